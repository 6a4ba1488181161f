/*
 * Immutable DHCP option preset holding a key, label, selector and its default values.
 */
namespace DnsmasqWebUI.Models.Dhcp;

public sealed record DhcpOptionPreset(
    string Key,
    string Label,
    string Selector,
    IReadOnlyList<string> DefaultValues);
