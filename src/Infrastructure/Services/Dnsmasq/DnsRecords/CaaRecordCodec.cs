/*
 * Converts a caa-record value into a row with a CAA payload and back. Parse builds the row from
 * four trimmed fields through the shared helpers, and Serialize casts the payload and joins its
 * fields.
 */
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;
using static DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.DnsRecordCodecHelpers;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

/// <summary>
/// Handles <c>caa-record=name,flags,tag,value</c>; the value keeps any commas.
/// </summary>
internal sealed class CaaRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "caa-record";
    public DnsRecordFamily Family => DnsRecordFamily.Caa;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        // Splitting into at most four parts leaves extra commas in the last field. For example,
        // "x.com,0,issue,a,b" gives tag "issue" and value "a,b". Missing fields come back as "".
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
