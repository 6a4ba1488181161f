/*
 * Converts a synth-domain value into a row and back, holding a two-address range as one
 * "start,end" field. Parse chooses the shape from the second and third fields, and Serialize joins
 * domain, range and prefix, dropping empty trailing ones.
 */
using System.Net;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;
using static DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.DnsRecordCodecHelpers;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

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
