using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Validation.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Infrastructure.Shell.Abstractions;
using DnsmasqWebUI.Models.Config;
using Microsoft.Extensions.Options;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Validation;

/// <summary>
/// Runs dnsmasq --test -C &lt;main config&gt;: exit 0 is a good config. Attempted is false when
/// dnsmasq itself could not be run (not found, or the shell failed).
/// </summary>
public sealed class DnsmasqConfigValidator(IOptions<ApplicationOptions> options, IShellCommandRunner shell) : IDnsmasqConfigValidator, IApplicationSingleton
{
    public async Task<ConfigValidationResult> ValidateAsync(CancellationToken ct = default)
    {
        var settings = options.Value;
        var result = await shell.RunAsync(
            $"{IShellCommandRunner.Quote(settings.DnsmasqPath)} --test -C {IShellCommandRunner.Quote(settings.MainConfigPath)}", ct);
        var attempted = result.ExitCode is not (-1 or 126 or 127);
        var message = result.Success ? "dnsmasq accepted the configuration."
            : attempted ? "dnsmasq rejected the configuration."
            : $"dnsmasq could not be run ({settings.DnsmasqPath}).";
        return new ConfigValidationResult(result.Success, attempted, result.ExitCode, result.StdOut, result.StdErr, message);
    }
}
