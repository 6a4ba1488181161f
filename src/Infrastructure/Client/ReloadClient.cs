using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Reload.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Infrastructure.Shell.Abstractions;
using DnsmasqWebUI.Models.Config;
using Microsoft.Extensions.Options;

namespace DnsmasqWebUI.Infrastructure.Client;

/// <summary>
/// Runs the configured reload command; exit 0 is success. Without a command nothing runs and
/// the result fails with exit code -1.
/// </summary>
public sealed class ReloadClient(IOptions<ApplicationOptions> options, IShellCommandRunner shell) : IReloadClient, IApplicationSingleton
{
    public async Task<ReloadResult> ReloadAsync(CancellationToken ct = default)
    {
        if (!options.Value.ReloadCommandConfigured)
            return new ReloadResult(false, -1, "", "No reload command is configured (Application:ReloadCommand).");
        var result = await shell.RunAsync(options.Value.ReloadCommand!, ct);
        return new ReloadResult(result.Success, result.ExitCode, result.StdOut, result.StdErr);
    }
}
