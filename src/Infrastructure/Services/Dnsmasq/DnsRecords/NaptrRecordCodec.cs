/*
 * Converts a naptr-record value into a row and back. Parse reads up to seven trimmed fields,
 * padding missing ones with "". Serialize always writes the six leading fields, and the
 * replacement only when present.
 */
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;
using static DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.DnsRecordCodecHelpers;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

/// <summary>
/// Handles <c>naptr-record=name,order,preference,flags,service,regexp[,replacement]</c>.
/// </summary>
internal sealed class NaptrRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "naptr-record";
    public DnsRecordFamily Family => DnsRecordFamily.Naptr;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        // At most seven parts, so commas after the sixth comma stay in the replacement, and an
        // empty replacement is held as null.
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
