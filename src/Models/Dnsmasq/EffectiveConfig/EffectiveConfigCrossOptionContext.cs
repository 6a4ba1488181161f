namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

/// <summary>
/// The status and pending changes a cross-option rule looks at.
/// </summary>
public sealed record EffectiveConfigCrossOptionContext(DnsmasqServiceStatus Status, IReadOnlyList<PendingOptionChange> Pending);
