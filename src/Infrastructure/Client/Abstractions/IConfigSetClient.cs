using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Reload.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq;

namespace DnsmasqWebUI.Infrastructure.Client.Abstractions;

/// <summary>
/// The config files dnsmasq loads, in load order.
/// </summary>
public interface IConfigSetClient
{
    Task<DnsmasqConfigSet?> GetConfigSetAsync(CancellationToken ct = default);
}
