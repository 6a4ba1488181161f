using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Reload.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq;

namespace DnsmasqWebUI.Infrastructure.Client.Abstractions;

/// <summary>
/// The status every page starts from.
/// </summary>
public interface IStatusClient
{
    Task<DnsmasqServiceStatus?> GetStatusAsync(CancellationToken ct = default);
}
