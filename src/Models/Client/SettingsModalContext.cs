namespace DnsmasqWebUI.Models.Client;

/// <summary>
/// Entry point that determines which content the shared settings modal shows.
/// </summary>
public enum SettingsModalContext
{
    /// <summary>
    /// All is zero, so a default value shows every section.
    /// </summary>
    All = 0,
    ServicePolling,
    LogsPolling,
    AppLogsPolling,
    LeasesPolling
}
