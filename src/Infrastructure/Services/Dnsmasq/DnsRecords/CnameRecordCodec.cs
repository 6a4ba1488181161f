namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;

/// <summary>
/// Handles <c>cname=a,b,c,...,target[,ttl]</c> — like <see cref="HostRecordCodec"/>,
/// the last field before an optional trailing TTL is the target and every
/// preceding field is an alias; but unlike host-record no IP field is
/// allowed or expected, so there's no lookback decision to make.
/// </summary>
internal sealed class CnameRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "cname";
    public DnsRecordFamily Family => DnsRecordFamily.Cname;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        string[] parts = sourceValue.Value.Split(',', StringSplitOptions.TrimEntries);
        // A TTL is only recognised when there are at least three fields, so "alias,300" keeps 300
        // as the target. Zero or negative numbers also stay names.
        bool hasTrailingTtl = parts.Length >= 3
            && int.TryParse(parts[^1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int trailingTtl)
            && trailingTtl > 0;
        // nameCount is the target's index: "a,b,t,600" gives aliases a and b, target t and TTL
        // 600. A single field gives zero aliases and becomes the target.
        int nameCount = hasTrailingTtl ? parts.Length - 2 : parts.Length - 1;
        int? ttl = hasTrailingTtl ? int.Parse(parts[^1], CultureInfo.InvariantCulture) : null;

        IReadOnlyList<string> aliases = nameCount >= 1 ? parts.Take(nameCount).ToArray() : Array.Empty<string>();
        string target = nameCount >= 0 && nameCount < parts.Length ? parts[nameCount] : "";

        string ttlSuffix = ttl.HasValue ? $" (TTL {ttl.Value})" : "";
        // Without aliases, the raw value is shown as written.
        string display = aliases.Count > 0
            ? $"{string.Join(", ", aliases)} → {target}{ttlSuffix}"
            : sourceValue.Value;

        return DnsRecordCodecHelpers.BaseRow(
            OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source,
            new CnamePayload(aliases, target, ttl), display);
    }

    public string Serialize(DnsRecordRow row)
    {
        var payload = (CnamePayload)row.Payload;
        var parts = payload.Aliases.Append(payload.Target).ToList();
        if (payload.Ttl is { } ttl) parts.Add(ttl.ToString(CultureInfo.InvariantCulture));
        return string.Join(",", parts);
    }
}
