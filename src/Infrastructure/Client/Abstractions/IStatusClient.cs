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

/// <summary>
/// The config files dnsmasq loads, in load order.
/// </summary>
public interface IConfigSetClient
{
    Task<DnsmasqConfigSet?> GetConfigSetAsync(CancellationToken ct = default);
}

/// <summary>
/// Runs the configured reload command.
/// </summary>
public interface IReloadClient
{
    Task<ReloadResult> ReloadAsync(CancellationToken ct = default);
}
