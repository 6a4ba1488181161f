/*
 * Turns one interface-name value into an InterfaceNamePayload of DNS name and interface spec plus
 * a display line, and Serialize writes the two back joined by a comma. Only the first two
 * comma-separated fields are read; anything after the second is not held in the payload, so it is
 * not written back.
 */
namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

using System;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;

/// <summary>
/// Handles <c>interface-name=name,interface[/4|/6]</c> — binds a DNS name to
/// whatever IP(s) the named interface currently has (rather than a literal
/// IP).
/// </summary>
internal sealed class InterfaceNameRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "interface-name";
    public DnsRecordFamily Family => DnsRecordFamily.InterfaceName;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        string[] parts = sourceValue.Value.Split(',', StringSplitOptions.TrimEntries);
        string dnsName = parts.Length > 0 ? parts[0] : "";
        // A missing field becomes an empty string, so the value "host" parses to name "host" and
        // interface "", and then serializes as "host,".
        string iface = parts.Length > 1 ? parts[1] : "";
        string display = $"{dnsName} bound to interface {iface}";

        return DnsRecordCodecHelpers.BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source,
            new InterfaceNamePayload(dnsName, iface), display);
    }

    public string Serialize(DnsRecordRow row)
    {
        var payload = (InterfaceNamePayload)row.Payload;
        return $"{payload.DnsName},{payload.InterfaceSpec}";
    }
}
