namespace DnsmasqWebUI.Models.Dhcp;

/// <summary>
/// The structured value of one dhcp-host line (named by the option semantics of dhcp-host).
/// </summary>
public sealed record DhcpHostEntry;
