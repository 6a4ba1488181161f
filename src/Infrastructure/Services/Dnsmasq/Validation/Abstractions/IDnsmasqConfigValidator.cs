namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Validation.Abstractions;

/// <summary>
/// Checks the config files with dnsmasq --test before a reload.
/// </summary>
public interface IDnsmasqConfigValidator
{
    Task<ConfigValidationResult> ValidateAsync(CancellationToken ct = default);
}
