/*
 * Renders one status badge, or a group of action badges, showing whether one effective-config
 * option is disabled, read-only or editable, and routes clicks to parent callbacks or to the
 * cascaded UI context. BuildRenderTree checks its cases in a fixed priority: capability-disabled,
 * then read-only source, then the editable flag. The first case that matches renders and returns,
 * and if none match nothing is rendered. The edit and cancel handlers prefer a parent
 * EventCallback that has a delegate and otherwise fall back to the cascaded Ui; confirm and revert
 * have no fallback.
 */
using DnsmasqWebUI.Components.Shared;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public class OptionStateBadge : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Disabled outranks every other state, so an option that is also read-only or editable
        // still shows only the disabled badge, with the reason as its tooltip.
        if (IsCapabilityDisabled)
        {
            builder.OpenComponent<StatusBadge>(0);
            builder.AddComponentParameter(1, "Kind", StatusBadgeKind.ReadOnly);
            builder.AddComponentParameter(2, "Text", "disabled");
            builder.AddComponentParameter(3, "Title", CapabilityDisabledReason);
            builder.AddComponentParameter(4, "Class", "status-badge-inline");
            builder.CloseComponent();
            return;
        }

        // Source is nullable, and the comparison with true treats a null Source as not read-only,
        // so control falls through to the editable branch.
        if (Source?.IsReadOnly == true)
        {
            var readonlyTitle = Source?.GetReadOnlyTooltip();
            // Only an interactive badge with a cascaded Ui gets click and mouse-leave handlers;
            // otherwise the plain, non-clickable read-only badge below is rendered with the same
            // tooltip.
            if (IsInteractive && Ui != null)
            {
                builder.OpenComponent<StatusBadge>(5);
                builder.AddComponentParameter(6, "Kind", StatusBadgeKind.ReadOnly);
                builder.AddComponentParameter(7, "Text", "readonly");
                builder.AddComponentParameter(8, "Clickable", true);
                // AnchorId becomes the element id, and the click handler passes the same id,
                // so the popover anchors to this badge. An empty AnchorId gives an
                // empty id.
                builder.AddComponentParameter(9, "Id", AnchorId);
                builder.AddComponentParameter(10, "Title", readonlyTitle);
                builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create(this, OnReadonlyClick));
                // Leaving the badge asks Ui to schedule the popover close instead of closing it at
                // once; how the close is timed is decided inside Ui.
                builder.AddComponentParameter(12, "OnMouseLeave", EventCallback.Factory.Create(this, OnReadonlyMouseLeave));
                builder.AddComponentParameter(13, "Class", "status-badge-inline");
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<StatusBadge>(14);
            builder.AddComponentParameter(15, "Kind", StatusBadgeKind.ReadOnly);
            builder.AddComponentParameter(16, "Text", "readonly");
            builder.AddComponentParameter(17, "Title", readonlyTitle);
            builder.AddComponentParameter(18, "Class", "status-badge-inline");
            builder.CloseComponent();
            return;
        }

        if (ShowEditableBadge)
        {
            // EditableAsButton defaults to true; when a parent sets it false, the else branch
            // renders a plain editable label with no click handler and no pending state.
            if (EditableAsButton)
            {
                // While this field is the active editor, the single badge is replaced by ok and
                // cancel buttons, plus revert when a change is pending, all wrapped in one span
                // carrying the inline class.
                if (IsActiveEditor)
                {
                    builder.OpenElement(19, "span");
                    builder.AddAttribute(20, "class", "status-badge-inline");
                    builder.OpenComponent<StatusBadge>(21);
                    builder.AddComponentParameter(22, "Kind", StatusBadgeKind.ActionOk);
                    builder.AddComponentParameter(23, "Text", "ok");
                    builder.AddComponentParameter(24, "Clickable", true);
                    builder.AddComponentParameter(25, "Title", "Apply this field change");
                    builder.AddComponentParameter(26, "AriaLabel", "Apply change");
                    builder.AddComponentParameter(27, "PreventBlurOnMouseDown", true);
                    builder.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create(this, OnConfirmClick));
                    builder.CloseComponent();
                    // The literal whitespace puts a gap between the ok and cancel badges in the
                    // output; the revert badge is appended after cancel with no such gap.
                    builder.AddMarkupContent(29, "\n                ");
                    builder.OpenComponent<StatusBadge>(30);
                    builder.AddComponentParameter(31, "Kind", StatusBadgeKind.ActionCancel);
                    builder.AddComponentParameter(32, "Text", "cancel");
                    builder.AddComponentParameter(33, "Clickable", true);
                    builder.AddComponentParameter(34, "Title", "Discard in-progress edits for this field");
                    builder.AddComponentParameter(35, "AriaLabel", "Cancel edit");
                    builder.AddComponentParameter(36, "PreventBlurOnMouseDown", true);
                    builder.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create(this, OnCancelClick));
                    builder.CloseComponent();
                    // Revert is offered only when the field already has a pending change that can
                    // be removed.
                    if (HasPendingChange)
                    {
                        builder.OpenComponent<StatusBadge>(38);
                        builder.AddComponentParameter(39, "Kind", StatusBadgeKind.ActionRevert);
                        builder.AddComponentParameter(40, "Text", "revert");
                        builder.AddComponentParameter(41, "Clickable", true);
                        builder.AddComponentParameter(42, "Title", "Remove this field from pending changes");
                        builder.AddComponentParameter(43, "AriaLabel", "Revert pending change");
                        builder.AddComponentParameter(44, "PreventBlurOnMouseDown", true);
                        builder.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create(this, OnRevertClick));
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenComponent<StatusBadge>(46);
                    // HasPendingChange picks the kind, text and title together; for example, true
                    // gives a "pending" badge titled "Pending change", and false gives an
                    // "editable" badge titled "Edit this field".
                    builder.AddComponentParameter(47, "Kind", HasPendingChange ? StatusBadgeKind.Pending : StatusBadgeKind.Editable);
                    builder.AddComponentParameter(48, "Text", HasPendingChange ? "pending" : "editable");
                    builder.AddComponentParameter(49, "Clickable", true);
                    builder.AddComponentParameter(50, "Title", HasPendingChange ? "Pending change" : "Edit this field");
                    builder.AddComponentParameter(51, "AriaLabel", "Edit");
                    builder.AddComponentParameter(52, "OnClick", EventCallback.Factory.Create(this, OnEditableClick));
                    builder.AddComponentParameter(53, "Class", "status-badge-inline");
                    builder.CloseComponent();
                }
            }
            else
            {
                builder.OpenComponent<StatusBadge>(54);
                builder.AddComponentParameter(55, "Kind", StatusBadgeKind.Editable);
                builder.AddComponentParameter(56, "Text", "editable");
                builder.AddComponentParameter(57, "Class", "status-badge-inline");
                builder.CloseComponent();
            }
        }
    }

    [Parameter]
    public ConfigValueSource? Source { get; set; }

    [Parameter]
    public object? Value { get; set; }

    [Parameter]
    public bool IsInteractive { get; set; }

    [Parameter]
    public bool ShowEditableBadge { get; set; }

    [Parameter]
    public bool HasPendingChange { get; set; }

    [Parameter]
    public bool IsActiveEditor { get; set; }

    [Parameter]
    public EventCallback OnConfirmRequested { get; set; }

    [Parameter]
    public EventCallback OnCancelRequested { get; set; }

    [Parameter]
    public EventCallback OnRevertRequested { get; set; }

    [Parameter]
    public string? FieldKey { get; set; }

    [Parameter]
    public EventCallback OnEditableClickRequested { get; set; }

    [Parameter]
    public bool IsCapabilityDisabled { get; set; }

    [Parameter]
    public string? CapabilityDisabledReason { get; set; }

    /// <summary>
    /// Defaults to an empty string; the same value is used as the read-only badge's element id and
    /// as the anchor passed in the popover click arguments.
    /// </summary>
    [Parameter]
    public string AnchorId { get; set; } = "";

    [Parameter]
    public string OptionName { get; set; } = "";

    [Parameter]
    public bool EditableAsButton { get; set; } = true;

    /// <summary>
    /// Supplied by an ancestor as a cascading value; when it is null, read-only badges are not
    /// clickable and the Ui fallbacks for edit and cancel do nothing.
    /// </summary>
    [CascadingParameter]
    public EffectiveConfigUiContext? Ui { get; set; }

    private async Task OnConfirmClick()
    {
        if (OnConfirmRequested.HasDelegate)
            await OnConfirmRequested.InvokeAsync();
    }

    /// <summary>
    /// A parent cancel callback takes precedence; only when none is bound does cancel fall back to
    /// deactivating the field through Ui, and with neither present the click does nothing.
    /// </summary>
    private async Task OnCancelClick()
    {
        if (OnCancelRequested.HasDelegate)
            await OnCancelRequested.InvokeAsync();
        else if (Ui != null)
            await Ui.DeactivateFieldAsync();
    }

    private async Task OnRevertClick()
    {
        if (OnRevertRequested.HasDelegate)
            await OnRevertRequested.InvokeAsync();
    }

    /// <summary>
    /// A bound parent handler replaces activation entirely, which is why it returns; otherwise the
    /// field is activated through Ui by FieldKey, and a null or empty key makes the click a no-op.
    /// </summary>
    private async Task OnEditableClick()
    {
        if (OnEditableClickRequested.HasDelegate)
        {
            await OnEditableClickRequested.InvokeAsync();
            return;
        }

        if (Ui != null && !string.IsNullOrEmpty(FieldKey))
            await Ui.ActivateFieldAsync(FieldKey);
    }

    /// <summary>
    /// Returns a completed task when Ui or Source is null; otherwise it packs the anchor id,
    /// source, option name and value into one args object and lets Ui decide how the popover is
    /// shown.
    /// </summary>
    private Task OnReadonlyClick()
    {
        if (Ui == null || Source == null)
            return Task.CompletedTask;

        var args = new ReadonlyBadgeClickedEventArgs(AnchorId, Source, OptionName, Value);
        return Ui.RequestReadonlyPopoverAsync(args);
    }

    private Task OnReadonlyMouseLeave()
    {
        // Without a cascaded Ui there is no popover to close, so the handler finishes immediately.
        if (Ui == null)
            return Task.CompletedTask;

        return Ui.ScheduleReadonlyPopoverCloseAsync();
    }
}
