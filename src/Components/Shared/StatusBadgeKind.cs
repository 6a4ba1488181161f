namespace DnsmasqWebUI.Components.Shared;

/// <summary>
/// The colour and meaning of a <see cref="StatusBadge"/>.
/// </summary>
public enum StatusBadgeKind
{
    Managed,
    SourceMain,
    SourceInclude,
    Editable,
    ReadOnly,
    Pending,
    ActionOk,
    ActionCancel,
    ActionRevert,
    NeutralPill
}
