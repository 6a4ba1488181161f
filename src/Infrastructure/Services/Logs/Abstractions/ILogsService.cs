namespace DnsmasqWebUI.Infrastructure.Services.Logs.Abstractions;

/// <summary>
/// Log reporting for the web UI.
/// </summary>
public interface ILogsService
{
    Task RunAndPushDnsmasqLogsAsync(CancellationToken ct = default);

    Task PushAppLogsSnapshotAsync(CancellationToken ct = default);

    /// <summary>
    /// Pushes only lines not yet drained, unlike the full snapshot.
    /// </summary>
    Task PushAppLogsPendingAsync(CancellationToken ct = default);
}
