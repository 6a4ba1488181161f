using DnsmasqWebUI.Infrastructure.Serialization.Parsers.DnsmasqConfig;

namespace DnsmasqWebUI.Models.Dnsmasq.PageStates;

/// <summary>
/// What the hosts page can do with a status: whether the managed hosts file can be edited (it is
/// set and dnsmasq loads it through addn-hosts), whether /etc/hosts is read, and expand-hosts.
/// </summary>
public sealed record HostsPageState(
    bool ExpandHostsEnabled,
    bool ManagedHostsAvailable,
    string? ManagedHostsUnavailableReason,
    bool SystemHostsActive,
    string? SystemHostsInactiveReason)
{
    public static HostsPageState FromStatus(DnsmasqServiceStatus status)
    {
        var managed = status.ManagedHostsFilePath;
        var loaded = !string.IsNullOrWhiteSpace(managed) && (status.AddnHostsPaths ?? []).Any(p =>
            DnsmasqConfIncludeParser.IsSamePath(p, managed) || DnsmasqConfIncludeParser.IsSamePath(p, Path.GetDirectoryName(managed)));
        var reason = string.IsNullOrWhiteSpace(managed)
            ? "No managed hosts file is set (Application:ManagedHostsFilePath)."
            : status.EffectiveConfig is null ? "The dnsmasq configuration could not be read."
            : !loaded ? $"dnsmasq does not load {managed}: add addn-hosts={managed} to your dnsmasq configuration."
            : null;
        return new HostsPageState(
            status.EffectiveConfig?.ExpandHosts == true,
            reason is null,
            reason,
            !status.NoHosts,
            status.NoHosts ? "no-hosts is set: dnsmasq does not read /etc/hosts." : null);
    }
}
