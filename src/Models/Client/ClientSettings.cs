namespace DnsmasqWebUI.Models.Client;

/// <summary>
/// The client settings as they are persisted in the browser; a missing value keeps its default.
/// </summary>
public class ClientSettings
{
    public int? ServiceStatusPollingInterval { get; set; }
    public int? RecentLogsPollingInterval { get; set; }
    public int? RecentLogsMaxLines { get; set; }
    public bool? RecentLogsAutoScroll { get; set; }
    public int? AppLogsPollingInterval { get; set; }
    public int? AppLogsMaxLines { get; set; }
    public bool? AppLogsAutoScroll { get; set; }
    public int? LeasesPollingInterval { get; set; }
}
