/*
 * Supplies the dnsmasq log panel with text. It prefers the log file named by the effective config
 * and falls back to the configured shell command. Each branch returns at most LogsMaxLines lines
 * joined by newlines, or a message saying why there are none.
 */
using DnsmasqWebUI.Infrastructure.Shell.Abstractions;
using DnsmasqWebUI.Models.Config;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Options;

namespace DnsmasqWebUI.Components.Dnsmasq.Logs;

/// <summary>
/// dnsmasq's recent log lines: the log-facility file when it names one, else the output of the
/// configured logs command.
/// </summary>
public partial class LogsSection
{
    [Inject] private IShellCommandRunner Shell { get; set; } = default!;
    [Inject] private IOptions<ApplicationOptions> AppOptions { get; set; } = default!;

    [Parameter] public DnsmasqServiceStatus? Status { get; set; }

    protected override async Task<string> ReadTextAsync(CancellationToken ct)
    {
        var path = EffectiveDnsmasqConfig.GetLogsPath(Status?.EffectiveConfig);
        if (path is not null)
            return File.Exists(path) ? string.Join('\n', await ReadLastLinesAsync(path, ct)) : $"{path} does not exist yet.";
        if (string.IsNullOrWhiteSpace(AppOptions.Value.LogsCommand))
            return "dnsmasq does not log to a file (log-facility), and no Application:LogsCommand is set.";
        var result = await Shell.RunAsync(AppOptions.Value.LogsCommand, ct);
        // Trimming the trailing newline first stops the split from yielding an empty last line
        // that would take one of the LogsMaxLines slots.
        var lines = result.StdOut.TrimEnd('\n').Split('\n');
        return result.Success
            ? string.Join('\n', lines.TakeLast(LogsMaxLines))
            : $"{AppOptions.Value.LogsCommand} failed (exit {result.ExitCode}): {result.StdErr}";
    }

    private async Task<IReadOnlyCollection<string>> ReadLastLinesAsync(string path, CancellationToken ct)
    {
        // The share flags let the file be read while another process still writes, renames or
        // deletes it.
        using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
        var lines = new Queue<string>();
        while (await reader.ReadLineAsync(ct) is { } line)
        {
            lines.Enqueue(line);
            if (lines.Count > LogsMaxLines)
                lines.Dequeue();
        }
        return lines;
    }
}
