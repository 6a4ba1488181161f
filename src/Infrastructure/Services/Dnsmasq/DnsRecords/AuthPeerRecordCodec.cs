/*
 * Turns one auth-peer option value into a record row and back: Parse splits the comma-separated IP
 * list into an AuthPeerPayload with a readable summary, and Serialize rebuilds the value from that
 * payload.
 */
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.DnsRecords;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

internal sealed class AuthPeerRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "auth-peer";
    public DnsRecordFamily Family => DnsRecordFamily.AuthPeer;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        // Empty items are kept, so "a,,b" yields three entries, the middle one empty.
        var ips = sourceValue.Value
            .Split(',', StringSplitOptions.TrimEntries);

        var displayValue = "AXFR peers: " + string.Join(", ", ips);

        var payload = new AuthPeerPayload(ips);

        return DnsRecordCodecHelpers.BaseRow(
            OptionName, Family, indexInOption, sourceValue.Value,
            sourceValue.Source, payload, displayValue);
    }

    public string Serialize(DnsRecordRow row)
    {
        var p = (AuthPeerPayload)row.Payload;
        return string.Join(",", p.Ips);
    }
}
