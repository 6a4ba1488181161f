/*
 * Event data for a read-only badge click; Value is untyped and may be null.
 */
namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

public record ReadonlyBadgeClickedEventArgs(
    string AnchorId,
    ConfigValueSource Source,
    string OptionName,
    object? Value);
