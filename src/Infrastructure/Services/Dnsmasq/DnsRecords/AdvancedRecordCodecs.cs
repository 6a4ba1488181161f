using System.Globalization;
using System.Net;
using System.Net.Sockets;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;
using static DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.DnsRecordCodecHelpers;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

/// <summary>
/// Handles <c>srv-host=_service._prot.domain[,target[,port[,priority[,weight]]]]</c>.
/// </summary>
internal sealed class SrvHostRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "srv-host";
    public DnsRecordFamily Family => DnsRecordFamily.Srv;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        var f = Fields(sourceValue.Value, 5);
        int? Number(string text) => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) && n is >= 0 and <= 65535 ? n : null;
        var payload = new SrvPayload(f[0], NullIfEmpty(f[1]), Number(f[2]), Number(f[3]), Number(f[4]));
        var summary = payload.Target is null
            ? $"{payload.ServiceName} (no target)"
            : $"{payload.ServiceName} → {payload.Target}{(payload.Port is { } port ? ":" + port : "")}"
                + (payload.Priority is { } p ? $" (priority {p}, weight {payload.Weight ?? 0})" : "");
        return BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source, payload, summary);
    }

    public string Serialize(DnsRecordRow row)
    {
        var p = (SrvPayload)row.Payload;
        string? N(int? n) => n?.ToString(CultureInfo.InvariantCulture);
        return JoinTrimmed(p.ServiceName, p.Target, N(p.Port), N(p.Priority), N(p.Weight));
    }
}

/// <summary>
/// Handles <c>naptr-record=name,order,preference,flags,service,regexp[,replacement]</c>.
/// </summary>
internal sealed class NaptrRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "naptr-record";
    public DnsRecordFamily Family => DnsRecordFamily.Naptr;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        var f = Fields(sourceValue.Value, 7);
        var payload = new NaptrPayload(f[0], f[1], f[2], f[3], f[4], f[5], NullIfEmpty(f[6]));
        return BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source, payload,
            $"{f[0]}: order {f[1]}, preference {f[2]}, service {f[4]}");
    }

    public string Serialize(DnsRecordRow row)
    {
        var p = (NaptrPayload)row.Payload;
        var line = string.Join(",", p.Name, p.Order, p.Preference, p.Flags, p.Service, p.Regexp);
        return string.IsNullOrEmpty(p.Replacement) ? line : line + "," + p.Replacement;
    }
}

/// <summary>
/// Handles <c>caa-record=name,flags,tag,value</c>; the value keeps any commas.
/// </summary>
internal sealed class CaaRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "caa-record";
    public DnsRecordFamily Family => DnsRecordFamily.Caa;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        var f = Fields(sourceValue.Value, 4);
        return BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source,
            new CaaPayload(f[0], f[1], f[2], f[3]), $"{f[0]}: {f[2]} {f[3]}");
    }

    public string Serialize(DnsRecordRow row)
    {
        var p = (CaaPayload)row.Payload;
        return string.Join(",", p.Name, p.Flags, p.Tag, p.Value);
    }
}

/// <summary>
/// Handles <c>dns-rr=name,RR-number,[hex data]</c>.
/// </summary>
internal sealed class DnsRrRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "dns-rr";
    public DnsRecordFamily Family => DnsRecordFamily.DnsRr;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        var f = Fields(sourceValue.Value, 3);
        return BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source,
            new DnsRrPayload(f[0], f[1], NullIfEmpty(f[2])), $"{f[0]}: type {f[1]}");
    }

    public string Serialize(DnsRecordRow row)
    {
        var p = (DnsRrPayload)row.Payload;
        return string.IsNullOrEmpty(p.HexData) ? $"{p.Name},{p.RrNumber}" : $"{p.Name},{p.RrNumber},{p.HexData}";
    }
}

/// <summary>
/// Handles <c>dynamic-host=name,[IPv4-address],[IPv6-address],interface</c>.
/// </summary>
internal sealed class DynamicHostRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "dynamic-host";
    public DnsRecordFamily Family => DnsRecordFamily.DynamicHost;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        var parts = sourceValue.Value.Split(',', StringSplitOptions.TrimEntries);
        var middle = parts.Length > 2 ? parts[1..^1] : [];
        string? Address(AddressFamily family) =>
            middle.FirstOrDefault(a => IPAddress.TryParse(a, out var ip) && ip.AddressFamily == family);
        var payload = new DynamicHostPayload(parts[0], Address(AddressFamily.InterNetwork), Address(AddressFamily.InterNetworkV6), parts.Length > 1 ? parts[^1] : "");
        return BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source, payload,
            $"{payload.Name} on {payload.Interface}");
    }

    public string Serialize(DnsRecordRow row)
    {
        var p = (DynamicHostPayload)row.Payload;
        return string.Join(",", new[] { p.Name, p.IPv4, p.IPv6, p.Interface }.Where(v => !string.IsNullOrEmpty(v)));
    }
}

/// <summary>
/// Handles <c>synth-domain=domain,address range[,prefix[*]]</c>, the range a CIDR or "start,end".
/// </summary>
internal sealed class SynthDomainRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "synth-domain";
    public DnsRecordFamily Family => DnsRecordFamily.SynthDomain;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        var f = Fields(sourceValue.Value, 4);
        var isRange = IPAddress.TryParse(f[1], out _) && IPAddress.TryParse(f[2], out _);
        var payload = isRange
            ? new SynthDomainPayload(f[0], f[1] + "," + f[2], NullIfEmpty(f[3]))
            : new SynthDomainPayload(f[0], f[1], NullIfEmpty(string.Join(",", new[] { f[2], f[3] }.Where(v => v.Length > 0))));
        return BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source, payload,
            $"{payload.Domain} for {payload.AddressRange}");
    }

    public string Serialize(DnsRecordRow row)
    {
        var p = (SynthDomainPayload)row.Payload;
        return JoinTrimmed(p.Domain, p.AddressRange, p.Prefix);
    }
}

/// <summary>
/// Handles <c>auth-soa=serial[,hostmaster[,refresh[,retry[,expiry]]]]</c>.
/// </summary>
internal sealed class AuthSoaRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "auth-soa";
    public DnsRecordFamily Family => DnsRecordFamily.AuthSoa;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        var f = Fields(sourceValue.Value, 5);
        return BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source,
            new AuthSoaPayload(f[0], NullIfEmpty(f[1]), NullIfEmpty(f[2]), NullIfEmpty(f[3]), NullIfEmpty(f[4])), $"serial {f[0]}");
    }

    public string Serialize(DnsRecordRow row)
    {
        var p = (AuthSoaPayload)row.Payload;
        return JoinTrimmed(p.Serial, p.Hostmaster, p.Refresh, p.Retry, p.Expiry);
    }
}
