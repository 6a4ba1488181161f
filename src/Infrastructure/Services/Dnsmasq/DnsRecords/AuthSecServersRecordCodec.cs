/*
 * Maps one auth-sec-servers option value to a record row and back: Parse splits the
 * comma-separated domain list into an AuthSecServersPayload plus a "Secondary NS" summary, and
 * Serialize joins those domains again.
 */
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.DnsRecords;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

internal sealed class AuthSecServersRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "auth-sec-servers";
    public DnsRecordFamily Family => DnsRecordFamily.AuthSecServers;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        // Each domain is trimmed, but blank items stay, so "ns1, ,ns2" gives three entries.
        var domains = sourceValue.Value
            .Split(',', StringSplitOptions.TrimEntries);

        var displayValue = "Secondary NS: " + string.Join(", ", domains);

        var payload = new AuthSecServersPayload(domains);

        return DnsRecordCodecHelpers.BaseRow(
            OptionName, Family, indexInOption, sourceValue.Value,
            sourceValue.Source, payload, displayValue);
    }

    public string Serialize(DnsRecordRow row)
    {
        // A row whose payload is another type makes this cast throw InvalidCastException.
        var p = (AuthSecServersPayload)row.Payload;
        // Spaces after commas are not restored, so "a, b" comes back as "a,b".
        return string.Join(",", p.Domains);
    }
}
