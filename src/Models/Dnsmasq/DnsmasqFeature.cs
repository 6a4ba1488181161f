namespace DnsmasqWebUI.Models.Dnsmasq;

/// <summary>
/// Optional parts of a dnsmasq build, named by its "Compile time options" line.
/// </summary>
public enum DnsmasqFeature
{
    Dhcp,
    Tftp,
    Dnssec,
    Dbus
}

/// <summary>
/// Which optional parts a dnsmasq build has.
/// </summary>
public sealed record DnsmasqCompileCapabilities(bool Dhcp, bool Tftp, bool Dnssec, bool Dbus);
