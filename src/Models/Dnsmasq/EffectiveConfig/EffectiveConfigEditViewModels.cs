/*
 * Enables nullable checking and declares enums for display mode, three-state toggles and issue
 * severity.
 */
#nullable enable

using DnsmasqWebUI.Models.Dnsmasq;

namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

public enum EffectiveConfigDisplayMode
{
    Normal,
    Edit
}

public enum ExplicitToggleState
{
    Default,
    Enabled,
    Disabled
}

public enum FieldIssueSeverity
{
    Warning,
    Error
}
