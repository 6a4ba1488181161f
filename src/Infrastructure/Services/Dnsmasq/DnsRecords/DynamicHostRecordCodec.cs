/*
 * Converts a dynamic-host value into a row and back. Parse takes the first field as the name and
 * the last as the interface, and looks for addresses only among the fields between them. Serialize
 * writes the non-empty fields in name, IPv4, IPv6, interface order.
 */
using System.Net;
using System.Net.Sockets;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;
using static DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.DnsRecordCodecHelpers;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

/// <summary>
/// Handles <c>dynamic-host=name,[IPv4-address],[IPv6-address],interface</c>.
/// </summary>
internal sealed class DynamicHostRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "dynamic-host";
    public DnsRecordFamily Family => DnsRecordFamily.DynamicHost;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        var parts = sourceValue.Value.Split(',', StringSplitOptions.TrimEntries);
        // With two fields or fewer there is no middle. So "h,eth0" gives no addresses and
        // interface eth0, and a single field gives an empty interface.
        var middle = parts.Length > 2 ? parts[1..^1] : [];
        // The first middle field that parses as an address of the wanted family is used, and the
        // rest are ignored.
        string? Address(AddressFamily family) =>
            middle.FirstOrDefault(a => IPAddress.TryParse(a, out var ip) && ip.AddressFamily == family);
        var payload = new DynamicHostPayload(parts[0], Address(AddressFamily.InterNetwork), Address(AddressFamily.InterNetworkV6), parts.Length > 1 ? parts[^1] : "");
        return BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source, payload,
            $"{payload.Name} on {payload.Interface}");
    }

    public string Serialize(DnsRecordRow row)
    {
        var p = (DynamicHostPayload)row.Payload;
        return string.Join(",", new[] { p.Name, p.IPv4, p.IPv6, p.Interface }.Where(v => !string.IsNullOrEmpty(v)));
    }
}
