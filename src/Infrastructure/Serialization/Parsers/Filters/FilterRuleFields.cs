using System.Net;

namespace DnsmasqWebUI.Infrastructure.Serialization.Parsers.Filters;

/// <summary>Which names an address= rule matches: every name ("#") or the listed domains.</summary>
public enum AddressMatchMode
{
    AllDomains,
    DomainPattern
}

/// <summary>What an address= rule answers: the null address ("#") or a given IP.</summary>
public enum AddressResponseMode
{
    NullSinkhole,
    SpecificIp
}

/// <summary>
/// An address= value from the guided form, "/domain[/domain…]/target", or typed raw.
/// </summary>
public sealed record AddressRuleFields(AddressMatchMode MatchMode, string DomainPath, AddressResponseMode ResponseMode, string ResponseValue, string? RawLine = null)
{
    /// <summary>Null when a domain or the IP is missing or the IP is not an address.</summary>
    public string? ToConfigLine()
    {
        if (RawLine is not null)
            return RawLine.Trim() is { Length: > 0 } raw ? raw : null;
        var domains = MatchMode == AddressMatchMode.AllDomains ? "#" : DomainPath.Trim().Trim('/');
        var target = ResponseMode == AddressResponseMode.NullSinkhole ? "#" : ResponseValue.Trim();
        if (domains.Length == 0 || (ResponseMode == AddressResponseMode.SpecificIp && !IPAddress.TryParse(target, out _)))
            return null;
        return $"/{domains}/{target}";
    }
}

/// <summary>The page's filter-rr form: the RR types dnsmasq drops from answers, "type[,type…]".</summary>
public sealed record FilterRrRuleFields(IReadOnlyList<string> RecordTypes)
{
    public static FilterRrRuleFields Parse(string raw) =>
        new(raw.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));

    internal static (string, string)? TwoParts(string raw, char separator, bool first)
    {
        var text = raw.Trim();
        var at = first ? text.IndexOf(separator) : text.LastIndexOf(separator);
        return at <= 0 || at == text.Length - 1 ? null : (text[..at].Trim(), text[(at + 1)..].Trim());
    }
}

/// <summary>alias=old-ip[-end],new-ip[,mask]: Left before the first comma, the rest in Right.</summary>
public sealed record AliasRuleFields(string Left, string Right, bool IsRaw)
{
    public static AliasRuleFields Parse(string raw) =>
        FilterRrRuleFields.TwoParts(raw, ',', first: true) is { } p ? new(p.Item1, p.Item2, false) : new(raw, "", true);
}

/// <summary>ipset=/domain[/domain…]/set[,set…]: the set after the last '/'.</summary>
public sealed record IpsetRuleFields(string DomainPath, string SetName, bool IsRaw)
{
    public static IpsetRuleFields Parse(string raw) =>
        raw.TrimStart().StartsWith('/') && FilterRrRuleFields.TwoParts(raw, '/', first: false) is { } p && p.Item1.Trim('/').Length > 0
            ? new(p.Item1.Trim('/'), p.Item2, false) : new(raw, "", true);
}

/// <summary>nftset=/domain[/domain…]/spec[,spec…]: the specs after the last '/'.</summary>
public sealed record NftsetRuleFields(string DomainPath, string SetSpecs, bool IsRaw)
{
    public static NftsetRuleFields Parse(string raw) =>
        IpsetRuleFields.Parse(raw) is { IsRaw: false } p ? new(p.DomainPath, p.SetName, false) : new(raw, "", true);
}

/// <summary>connmark-allowlist=mark[/mask],pattern[/pattern…]: the mark before the first comma.</summary>
public sealed record ConnmarkAllowlistRuleFields(string Mark, string Domain, bool IsRaw)
{
    public static ConnmarkAllowlistRuleFields Parse(string raw) =>
        FilterRrRuleFields.TwoParts(raw, ',', first: true) is { } p ? new(p.Item1, p.Item2, false) : new(raw, "", true);
}
