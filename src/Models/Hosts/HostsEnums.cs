/*
 * Declares hosts-view enums: two grouping modes, four row sources and four sort orders.
 */
namespace DnsmasqWebUI.Models.Hosts;

public enum HostsGroupingMode
{
    Source,
    Activity
}

public enum HostsRowSourceKind
{
    Managed,
    SystemHosts,
    AddnHosts,
    Hostsdir
}

public enum HostsSortMode
{
    Address,
    Name,
    EffectiveName,
    LineNumber
}
