using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Reload.Abstractions;

namespace DnsmasqWebUI.Infrastructure.Client.Abstractions;

/// <summary>
/// Runs the configured reload command.
/// </summary>
public interface IReloadClient
{
    Task<ReloadResult> ReloadAsync(CancellationToken ct = default);
}
