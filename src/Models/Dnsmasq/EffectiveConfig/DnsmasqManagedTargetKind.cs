/*
 * Names two managed targets: the managed config and the managed hosts.
 */
namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

public enum DnsmasqManagedTargetKind
{
    ManagedConfig,
    ManagedHosts
}
