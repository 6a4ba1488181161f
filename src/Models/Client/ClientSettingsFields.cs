using DnsmasqWebUI.Models.Client.Abstractions;

namespace DnsmasqWebUI.Models.Client;

/// <summary>
/// The current client settings, read by the sections at every render. Shared by all circuits:
/// each circuit copies its browser's stored values in when it loads them.
/// </summary>
public static class ClientSettingsFields
{
    /// <summary>
    /// Each field pairs a label, the modal context that lists it, a default and a validator. The
    /// default 5 lies inside Interval's 1–3600 range.
    /// </summary>
    public static readonly ClientSettingsField<int> ServiceStatusPollingInterval =
        new("Service status polling interval (seconds)", SettingsModalContext.ServicePolling, 5, Interval);

    public static readonly ClientSettingsField<int> RecentLogsPollingInterval =
        new("Recent logs polling interval (seconds)", SettingsModalContext.LogsPolling, 5, Interval);

    /// <summary>
    /// The default 200 lies inside MaxLines' 10–5000 range.
    /// </summary>
    public static readonly ClientSettingsField<int> RecentLogsMaxLines =
        new("Recent logs max lines", SettingsModalContext.LogsPolling, 200, MaxLines);

    /// <summary>
    /// A bool has no invalid value, so this validator always returns null and Set always keeps a
    /// stored value.
    /// </summary>
    public static readonly ClientSettingsField<bool> RecentLogsAutoScroll =
        new("Recent logs auto-scroll", SettingsModalContext.LogsPolling, true, _ => null);

    public static readonly ClientSettingsField<int> AppLogsPollingInterval =
        new("App logs polling interval (seconds)", SettingsModalContext.AppLogsPolling, 5, Interval);

    public static readonly ClientSettingsField<int> AppLogsMaxLines =
        new("App logs max lines", SettingsModalContext.AppLogsPolling, 500, MaxLines);

    public static readonly ClientSettingsField<bool> AppLogsAutoScroll =
        new("App logs auto-scroll", SettingsModalContext.AppLogsPolling, true, _ => null);

    public static readonly ClientSettingsField<int> LeasesPollingInterval =
        new("Leases polling interval (seconds)", SettingsModalContext.LeasesPolling, 10, Interval);

    /// <summary>The fields the modal shows for a context; All shows every field.</summary>
    public static IReadOnlyList<IClientSettingsField> For(SettingsModalContext context)
    {
        (SettingsModalContext Context, IClientSettingsField Field)[] all =
        [
            (ServiceStatusPollingInterval.Context, ServiceStatusPollingInterval),
            (RecentLogsPollingInterval.Context, RecentLogsPollingInterval),
            (RecentLogsMaxLines.Context, RecentLogsMaxLines),
            (RecentLogsAutoScroll.Context, RecentLogsAutoScroll),
            (AppLogsPollingInterval.Context, AppLogsPollingInterval),
            (AppLogsMaxLines.Context, AppLogsMaxLines),
            (AppLogsAutoScroll.Context, AppLogsAutoScroll),
            (LeasesPollingInterval.Context, LeasesPollingInterval)
        ];
        // All matches every field. Any other context keeps only that context's fields, in the
        // order of the array above.
        return all.Where(f => context == SettingsModalContext.All || f.Context == context).Select(f => f.Field).ToList();
    }

    /// <summary>
    /// A snapshot of the current values for storing. Every property is set, none is left null.
    /// </summary>
    public static ClientSettings ToSettings() => new()
    {
        ServiceStatusPollingInterval = ServiceStatusPollingInterval.Value,
        RecentLogsPollingInterval = RecentLogsPollingInterval.Value,
        RecentLogsMaxLines = RecentLogsMaxLines.Value,
        RecentLogsAutoScroll = RecentLogsAutoScroll.Value,
        AppLogsPollingInterval = AppLogsPollingInterval.Value,
        AppLogsMaxLines = AppLogsMaxLines.Value,
        AppLogsAutoScroll = AppLogsAutoScroll.Value,
        LeasesPollingInterval = LeasesPollingInterval.Value
    };

    /// <summary>Copies the stored values in; a missing or invalid one leaves the field as it is.</summary>
    public static void Apply(ClientSettings settings)
    {
        // Each field is set on its own, so an invalid stored value for one does not stop the
        // others from being copied.
        Set(ServiceStatusPollingInterval, settings.ServiceStatusPollingInterval);
        Set(RecentLogsPollingInterval, settings.RecentLogsPollingInterval);
        Set(RecentLogsMaxLines, settings.RecentLogsMaxLines);
        Set(RecentLogsAutoScroll, settings.RecentLogsAutoScroll);
        Set(AppLogsPollingInterval, settings.AppLogsPollingInterval);
        Set(AppLogsMaxLines, settings.AppLogsMaxLines);
        Set(AppLogsAutoScroll, settings.AppLogsAutoScroll);
        Set(LeasesPollingInterval, settings.LeasesPollingInterval);
    }

    private static void Set<T>(ClientSettingsField<T> field, T? value) where T : struct
    {
        // Taken before the assignment below so that a failed check can put it back.
        var previous = field.Value;
        // A value the browser never stored arrives as null, and the field keeps its current value.
        if (value is null)
            return;
        field.Value = value.Value;
        // Validate takes no argument, so it checks the value just assigned. On failure the
        // previous value returns; e.g. a stored interval of 0 fails 1–3600 and is dropped.
        if (field.Validate() is not null)
            field.Value = previous;
    }

    /// <summary>
    /// Inclusive bounds: 1 and 3600 pass, while 0 and 3601 return the message.
    /// </summary>
    private static string? Interval(int seconds) =>
        seconds is >= 1 and <= 3600 ? null : "Enter an interval from 1 to 3600 seconds.";

    /// <summary>
    /// Inclusive bounds: 10 and 5000 pass, while 9 and 5001 return the message.
    /// </summary>
    private static string? MaxLines(int lines) =>
        lines is >= 10 and <= 5000 ? null : "Enter a number of lines from 10 to 5000.";
}
