/*
 * Kinds of managed-hosts line changes, including moves that only change order.
 */
namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

public enum ManagedHostsLineDiffKind
{
    Added,
    Removed,
    Modified,
    OrderOnly
}
