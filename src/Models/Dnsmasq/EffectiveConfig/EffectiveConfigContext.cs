/*
 * Scopes the effective-config view to all options or one of four areas.
 */
namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

public enum EffectiveConfigContext
{
    All,
    Hosts,
    Dhcp,
    DnsRecords,
    Filters
}
