namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

/// <summary>
/// Which dnsmasq source role a literal line belongs to.
/// </summary>
public enum DnsmasqConfFileSource
{
    /// <summary>
    /// Main is zero, the default when no role is set.
    /// </summary>
    Main,
    ConfFile,
    ConfDir
}
