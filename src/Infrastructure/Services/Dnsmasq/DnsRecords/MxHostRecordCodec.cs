namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

using System;
using System.Globalization;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;

/// <summary>
/// Handles <c>mx-host=domain[,mx-hostname[,preference]]</c>, kept in
/// <see cref="MxPayload"/> and serialized back as-is. A lone second field
/// that is an integer is read as a preference without an MX hostname.
/// </summary>
internal sealed class MxHostRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "mx-host";
    public DnsRecordFamily Family => DnsRecordFamily.Mx;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        string[] parts = sourceValue.Value.Split(',', StringSplitOptions.TrimEntries);
        if (parts.Length == 0)
        {
            return DnsRecordCodecHelpers.BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source,
                new MxPayload("", null, null), sourceValue.Value);
        }

        string domain = parts[0];
        string? mxHostname = null;
        int? preference = null;

        // The preference must fit the 16-bit MX range 0–65535, so "example.com,70000" reads 70000
        // as a hostname.
        if (parts.Length == 2)
        {
            // A bare integer in the second position (`mx-host=example.com,10`)
            // is a preference with no explicit MX hostname — rare but real;
            // still round-trips through MxHostRecordCodec.Serialize
            // (it gets its own formatting branch there, since `,10` would
            // collide with the `mx-host=domain,hostname`-only branch).
            if (int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int shortPref) && shortPref >= 0 && shortPref <= 65535)
                preference = shortPref;
            else
                mxHostname = parts[1];
        }
        else if (parts.Length >= 3)
        {
            // Fields after the third are ignored and not written back.
            mxHostname = parts[1];
            // A non-integer or out-of-range third field degrades to a
            // null preference rather than failing the whole parse.
            if (int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int preferenceValue)
                && preferenceValue >= 0 && preferenceValue <= 65535)
                preference = preferenceValue;
        }

        // A preference without a hostname shows "(default)" in the hostname slot.
        string display = preference is { } pref
            ? $"{domain} → {mxHostname ?? "(default)"} (preference {pref})"
            : mxHostname != null ? $"{domain} → {mxHostname}" : domain;

        return DnsRecordCodecHelpers.BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source,
            new MxPayload(domain, mxHostname, preference), display);
    }

    public string Serialize(DnsRecordRow row)
    {
        var payload = (MxPayload)row.Payload;
        // Branch order matters: the case with both values set must be checked before the
        // preference-only case. That case writes "domain,10", which reparses as a preference. An
        // invalid third field was parsed as null, so "d,mx,abc" writes back as "d,mx".
        if (payload.Hostname == null && payload.Preference == null) return payload.Domain;
        if (payload.Hostname != null && payload.Preference is { } pref) return $"{payload.Domain},{payload.Hostname},{pref}";
        if (payload.Preference is { } pref2) return $"{payload.Domain},{pref2}";
        return $"{payload.Domain},{payload.Hostname}";
    }
}
