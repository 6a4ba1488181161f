using DnsmasqWebUI.Models.Shell;

namespace DnsmasqWebUI.Infrastructure.Shell.Abstractions;

/// <summary>
/// Runs the configured commands (reload, status, logs) and dnsmasq itself through /bin/sh -c.
/// </summary>
public interface IShellCommandRunner
{
    /// <summary>Never throws for a failing command: the exit code and output come back.</summary>
    Task<ShellResult> RunAsync(string command, CancellationToken ct = default);

    /// <summary>Quotes one argument for /bin/sh, e.g. a path with spaces.</summary>
    static string Quote(string value) => "'" + value.Replace("'", "'\\''") + "'";
}
