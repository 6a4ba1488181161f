/*
 * Turns one auth-soa value into a row with five SOA fields and back. Parse splits the text into
 * fields, and Serialize joins the payload's fields again in the same order.
 */
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;
using static DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.DnsRecordCodecHelpers;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

/// <summary>
/// Handles <c>auth-soa=serial[,hostmaster[,refresh[,retry[,expiry]]]]</c>.
/// </summary>
internal sealed class AuthSoaRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "auth-soa";
    public DnsRecordFamily Family => DnsRecordFamily.AuthSoa;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        // The serial is kept as given, while each optional field that is empty becomes null in the
        // payload. The row's summary names only the serial.
        var f = Fields(sourceValue.Value, 5);
        return BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source,
            new AuthSoaPayload(f[0], NullIfEmpty(f[1]), NullIfEmpty(f[2]), NullIfEmpty(f[3]), NullIfEmpty(f[4])), $"serial {f[0]}");
    }

    public string Serialize(DnsRecordRow row)
    {
        // Assumes the row was produced by this codec; a row with another payload type throws
        // InvalidCastException.
        var p = (AuthSoaPayload)row.Payload;
        return JoinTrimmed(p.Serial, p.Hostmaster, p.Refresh, p.Retry, p.Expiry);
    }
}
