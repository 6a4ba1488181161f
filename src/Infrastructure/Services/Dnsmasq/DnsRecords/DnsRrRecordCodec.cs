/*
 * Converts a dns-rr value into a row with a raw-record payload and back. Parse reads at most three
 * fields, so the hex data keeps any commas, and an empty hex field becomes null.
 */
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;
using static DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.DnsRecordCodecHelpers;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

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
        // The hex field and its comma are left out when empty. For example, name "x.com", number
        // "99" and no data give "x.com,99".
        return string.IsNullOrEmpty(p.HexData) ? $"{p.Name},{p.RrNumber}" : $"{p.Name},{p.RrNumber},{p.HexData}";
    }
}
