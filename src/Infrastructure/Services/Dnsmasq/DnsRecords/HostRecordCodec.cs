namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;

/// <summary>
/// Handles <c>host-record=fqdn[,alias...][,ip][,ip6][,ttl]</c> — the IPs and
/// any trailing TTL come LAST after all hostnames.
/// </summary>
internal sealed class HostRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "host-record";
    public DnsRecordFamily Family => DnsRecordFamily.HostRecord;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        string[] parts = sourceValue.Value.Split(',', StringSplitOptions.TrimEntries);
        if (parts.Length == 0)
        {
            return DnsRecordCodecHelpers.BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source,
                new HostRecordPayload(Array.Empty<string>(), null, null, null), sourceValue.Value);
        }

        // Trailing TTL is distinguished by shape: a value that parses as a
        // positive integer AND is preceded by at least one owner name is a
        // TTL, not an alias. Any other field that's a valid IP is sorted into
        // IPv4 or IPv6 by its address family; everything else is an owner name.
        bool hasTrailingTtl = parts.Length >= 2
            && int.TryParse(parts[^1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int trailingTtl)
            && trailingTtl > 0;
        int recordCount = hasTrailingTtl ? parts.Length - 2 : parts.Length - 1;
        int? ttl = hasTrailingTtl ? int.Parse(parts[^1], CultureInfo.InvariantCulture) : null;

        // The first field is always an owner, even if it parses as an IP.
        var owners = new List<string> { parts[0] };
        string? ipv4 = null, ipv6 = null;
        for (int i = 1; i <= recordCount; i++)
        {
            string token = parts[i];
            if (IPAddress.TryParse(token, out var ip))
            {
                // Each address family holds one address; a later address of the same family
                // replaces an earlier one.
                if (ip.AddressFamily == AddressFamily.InterNetwork) ipv4 = token;
                else ipv6 = token;
            }
            else
            {
                owners.Add(token);
            }
        }

        var display = new StringBuilder();
        display.Append(string.Join(", ", owners));
        if (ipv4 != null) display.Append(" → ").Append(ipv4);
        // IPv6 follows IPv4 after a comma, or takes the arrow itself when there is no IPv4.
        if (ipv6 != null) display.Append(ipv4 != null ? ", " : " → ").Append(ipv6);
        if (ttl is { } t) display.Append($" (TTL {t})");

        return DnsRecordCodecHelpers.BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source,
            new HostRecordPayload(owners, ipv4, ipv6, ttl),
            display.Length > 0 ? display.ToString() : sourceValue.Value);
    }

    public string Serialize(DnsRecordRow row)
    {
        var payload = (HostRecordPayload)row.Payload;
        // Written back as owners, IPv4, IPv6, TTL in that order whatever the input order was, with
        // spaces around fields trimmed.
        var parts = new List<string>(payload.Owners);
        if (!string.IsNullOrEmpty(payload.IPv4)) parts.Add(payload.IPv4);
        if (!string.IsNullOrEmpty(payload.IPv6)) parts.Add(payload.IPv6);
        if (payload.Ttl is { } ttl) parts.Add(ttl.ToString(CultureInfo.InvariantCulture));
        return string.Join(",", parts);
    }
}
