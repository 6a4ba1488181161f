/*
 * Bundles the async callbacks a parent hands down to effective-config rows and badges. A child
 * raises help, popover, activation and commit requests through them without holding the parent.
 */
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
    /// <summary>
    /// Unlike the other callbacks this one is optional, so a caller must check it for null.
    /// </summary>
    public Func<string, string, Task>? RevertFieldAsync { get; init; }
}
