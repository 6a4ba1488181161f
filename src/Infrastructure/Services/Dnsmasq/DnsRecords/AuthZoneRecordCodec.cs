namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

using System;
using System.Linq;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;

/// <summary>
/// Handles <c>auth-zone=domain[,subnet|,exclude...]</c> — declares a zone the
/// DNS server is authoritative for, with optional subnet scoping and
/// exclusion of individual IPs/interfaces. The remaining fields are kept as
/// plain strings — this codec has no need to distinguish a subnet from an
/// exclusion, since it round-trips the raw text unchanged either way.
/// </summary>
internal sealed class AuthZoneRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "auth-zone";
    public DnsRecordFamily Family => DnsRecordFamily.AuthZone;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        string[] parts = sourceValue.Value.Split(',', StringSplitOptions.TrimEntries);
        string domain = parts.Length > 0 ? parts[0] : "";
        // Everything after the domain is kept in order as plain strings, so serializing rejoins it
        // with commas. Only the whitespace around each field is lost.
        string[] rest = parts.Length > 1 ? parts.Skip(1).ToArray() : Array.Empty<string>();
        string display = rest.Length > 0
            ? $"Authoritative zone {domain}: {string.Join(", ", rest)}"
            : $"Authoritative zone {domain}";

        return DnsRecordCodecHelpers.BaseRow(
            OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source,
            new AuthZonePayload(domain, rest), display);
    }

    public string Serialize(DnsRecordRow row)
    {
        var payload = (AuthZonePayload)row.Payload;
        // With no extra fields the bare domain is written with no trailing comma. "zone," parses
        // to one empty field and so writes back as "zone,".
        return payload.SubnetsAndExcludes.Count > 0
            ? $"{payload.Domain},{string.Join(",", payload.SubnetsAndExcludes)}"
            : payload.Domain;
    }
}
