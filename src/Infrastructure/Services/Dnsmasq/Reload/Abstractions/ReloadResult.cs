/*
 * Holds one reload attempt's outcome: success flag, exit code and captured output streams.
 */
namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Reload.Abstractions
{
    /// <summary>
    /// Nothing here ties Success to ExitCode, so whoever creates it sets both.
    /// </summary>
    public record ReloadResult(bool Success, int ExitCode, string StdOut, string StdErr);
}
