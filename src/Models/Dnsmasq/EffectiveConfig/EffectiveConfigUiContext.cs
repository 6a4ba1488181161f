namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

/// <summary>
/// The callbacks the effective-config section cascades to its rows and badges.
/// </summary>
public sealed class EffectiveConfigUiContext
{
    public required Func<ConfigOptionHelpRequestEventArgs, Task> RequestOptionHelpAsync { get; init; }
    public required Func<ReadonlyBadgeClickedEventArgs, Task> RequestReadonlyPopoverAsync { get; init; }
    public required Func<Task> ScheduleReadonlyPopoverCloseAsync { get; init; }
    public required Func<string, Task> ActivateFieldAsync { get; init; }
    public required Func<Task> DeactivateFieldAsync { get; init; }
    public required Func<EffectiveConfigEditCommittedArgs, Task> CommitFieldAsync { get; init; }
    public Func<string, string, Task>? RevertFieldAsync { get; init; }
}

/// <summary>
/// A request to show (or, on mouse leave, to close) the help popover of an option label.
/// </summary>
public sealed class ConfigOptionHelpRequestEventArgs
{
    public string? HelpKey { get; init; }
    public string? OptionLabel { get; init; }
    public string? AnchorId { get; init; }
    public bool IsLabelMouseLeave { get; init; }
}
