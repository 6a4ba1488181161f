using System.Net;
using System.Numerics;
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.EffectiveConfig;

namespace DnsmasqWebUI.Models.Hosts;

/// <summary>
/// The names dnsmasq's expand-hosts gives a hosts entry: each name without a dot also gets the
/// domain= that applies to the address (a domain whose range holds it, else one for all clients).
/// Domains for an interface or taken from resolv.conf ("#") cannot be told here and are skipped.
/// </summary>
public static class HostsEffectiveNames
{
    public static IReadOnlyList<string> Expand(IReadOnlyList<string> names, bool expandHosts, IReadOnlyList<string> domainValues, string address)
    {
        var domain = expandHosts ? PickDomain(domainValues, address) : null;
        return domain is null
            ? names
            : names.Concat(names.Where(n => !n.Contains('.')).Select(n => n + "." + domain.DomainPart)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    public static string? ExplainSuffixSource(bool expandHosts, IReadOnlyList<string> domainValues, string address, IReadOnlyList<string> names)
    {
        var domain = expandHosts && names.Any(n => !n.Contains('.')) ? PickDomain(domainValues, address) : null;
        return domain is null ? null : $"expand-hosts adds {domain.DomainPart} (from domain={domain.ToConfigLine()})";
    }

    private static DomainRuleFields? PickDomain(IReadOnlyList<string> domainValues, string address)
    {
        var rules = domainValues.Select(DomainRuleFields.Parse).Where(r => !r.IsRaw && r.DomainPart != "#").ToList();
        return rules.FirstOrDefault(r => r.Scope == DomainRuleScope.AddressRangeOrIp && InRange(address, r.MiddlePart))
            ?? rules.FirstOrDefault(r => r.Scope == DomainRuleScope.Unconditional);
    }

    /// <summary>A single address, "start,end" or a subnet "net/bits".</summary>
    private static bool InRange(string address, string range)
    {
        if (!IPAddress.TryParse(address, out var ip))
            return false;
        var parts = range.Split(',');
        if (parts.Length == 2)
            return IPAddress.TryParse(parts[0], out var start) && IPAddress.TryParse(parts[1], out var end)
                && Value(start) <= Value(ip) && Value(ip) <= Value(end) && start.AddressFamily == ip.AddressFamily;
        var slash = range.IndexOf('/');
        if (!IPAddress.TryParse(slash < 0 ? range : range[..slash], out var net) || net.AddressFamily != ip.AddressFamily)
            return false;
        var bits = net.GetAddressBytes().Length * 8;
        var prefix = slash < 0 ? bits : int.Parse(range[(slash + 1)..]);
        return Value(net) >> (bits - prefix) == Value(ip) >> (bits - prefix);
    }

    private static BigInteger Value(IPAddress ip) => new(ip.GetAddressBytes(), isUnsigned: true, isBigEndian: true);
}
