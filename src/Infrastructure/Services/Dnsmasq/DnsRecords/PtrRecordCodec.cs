namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

using System;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;

/// <summary>
/// Handles <c>ptr-record=name[,target]</c> — the form is 2-field and the
/// target is OPTIONAL, so a name without a second field is a valid state
/// rather than truncated input.
/// </summary>
internal sealed class PtrRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "ptr-record";
    public DnsRecordFamily Family => DnsRecordFamily.Ptr;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        string[] parts = sourceValue.Value.Split(',', StringSplitOptions.TrimEntries);
        string name = parts.Length > 0 ? parts[0] : "";
        // Fields after the second are dropped. "name," yields an empty target that displays as
        // "name → " but serializes as "name".
        string? target = parts.Length > 1 ? parts[1] : null;
        string display = target != null ? $"{name} → {target}" : name;

        return DnsRecordCodecHelpers.BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source,
            new PtrPayload(name, target), display);
    }

    public string Serialize(DnsRecordRow row)
    {
        var payload = (PtrPayload)row.Payload;
        // Empty and null targets both write the bare name.
        return string.IsNullOrEmpty(payload.Target) ? payload.Name : $"{payload.Name},{payload.Target}";
    }
}
