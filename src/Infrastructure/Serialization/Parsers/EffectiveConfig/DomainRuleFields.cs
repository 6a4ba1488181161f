using System.Net;

namespace DnsmasqWebUI.Infrastructure.Serialization.Parsers.EffectiveConfig;

/// <summary>
/// What a domain= rule applies to: every client, an address range (or one address, or a
/// subnet), or the clients of one interface.
/// </summary>
public enum DomainRuleScope
{
    Unconditional,
    AddressRangeOrIp,
    InterfaceName
}

/// <summary>
/// A dnsmasq domain= value as guided fields: "&lt;domain&gt;[,&lt;range&gt;][,local]" or
/// "&lt;domain&gt;,&lt;interface&gt;". A value that does not fit them is kept raw.
/// </summary>
public sealed record DomainRuleFields(string DomainPart, DomainRuleScope Scope, string MiddlePart, bool AddLocalForRange, string? RawLineFallback)
{
    public bool IsRaw => RawLineFallback is not null;

    public static DomainRuleFields Parse(string line)
    {
        var parts = line.Trim().Split(',', StringSplitOptions.TrimEntries);
        var local = parts.Length > 1 && parts[^1] == "local";
        var middle = parts[1..(local ? parts.Length - 1 : parts.Length)];
        if (parts[0].Length == 0 || middle.Any(p => p.Length == 0) || middle.Length > 2)
            return FromRawConfigLine(line);
        if (middle.Length == 0)
            return new(parts[0], DomainRuleScope.Unconditional, "", local, null);
        if (middle.All(IsAddressOrSubnet))
            return new(parts[0], DomainRuleScope.AddressRangeOrIp, string.Join(',', middle), local, null);
        return middle.Length == 1 && !local
            ? new(parts[0], DomainRuleScope.InterfaceName, middle[0], false, null)
            : FromRawConfigLine(line);
    }

    /// <summary>Keeps the typed text as it is (a leading "domain=" removed).</summary>
    public static DomainRuleFields FromRawConfigLine(string raw)
    {
        var text = raw.Trim();
        if (text.StartsWith("domain=", StringComparison.Ordinal))
            text = text["domain=".Length..].Trim();
        return new("", DomainRuleScope.Unconditional, "", false, text);
    }

    /// <summary>A readable form of a rule, e.g. "lan for 192.168.1.0/24 (local)".</summary>
    public static string FormatSummary(string line)
    {
        var fields = Parse(line);
        var local = fields.AddLocalForRange ? " (local)" : "";
        return fields switch
        {
            { IsRaw: true } => line,
            { Scope: DomainRuleScope.AddressRangeOrIp } => $"{fields.DomainPart} for {fields.MiddlePart.Replace(",", " – ")}{local}",
            { Scope: DomainRuleScope.InterfaceName } => $"{fields.DomainPart} on interface {fields.MiddlePart}",
            _ => $"{fields.DomainPart} for all clients{local}"
        };
    }

    /// <summary>The domain= value; "" when the domain is empty.</summary>
    public string ToConfigLine()
    {
        if (IsRaw)
            return RawLineFallback!;
        if (DomainPart.Length == 0)
            return "";
        var line = DomainPart;
        if (Scope != DomainRuleScope.Unconditional && MiddlePart.Length > 0)
            line += "," + MiddlePart;
        if (AddLocalForRange && Scope != DomainRuleScope.InterfaceName)
            line += ",local";
        return line;
    }

    private static bool IsAddressOrSubnet(string part)
    {
        var slash = part.IndexOf('/');
        return IPAddress.TryParse(slash < 0 ? part : part[..slash], out _)
            && (slash < 0 || int.TryParse(part[(slash + 1)..], out _));
    }
}
