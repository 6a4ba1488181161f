/*
 * Supplies the log panel with this app's own buffered log lines, capped at the panel's line limit
 * and joined by newlines.
 */
using DnsmasqWebUI.Infrastructure.Services.Logs.Abstractions;
using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Components.Dnsmasq.AppLogs;

/// <summary>
/// This app's own recent log lines.
/// </summary>
public partial class AppLogsSection
{
    [Inject] private IAppLogsBuffer Buffer { get; set; } = default!;

    protected override Task<string> ReadTextAsync(CancellationToken ct) =>
        Task.FromResult(string.Join('\n', Buffer.GetRecent(LogsMaxLines)));
}
