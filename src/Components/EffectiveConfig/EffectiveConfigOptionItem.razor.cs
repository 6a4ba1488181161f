/*
 * Renders one single-value option: a help label, then either a text input with a state badge or
 * plain text with a badge. The input appears only in edit mode, for the active field, with a
 * source that is not read-only and a capability that is not disabled. Typed text is buffered in
 * _editValue and sent to the parent on every keystroke; losing focus reports the buffered or
 * original value through OnBlur. OnParametersSet clears the buffer whenever the field stops being
 * edited. The display mode arrives as a cascading parameter rather than through the parent's
 * attributes.
 */
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public class EffectiveConfigOptionItem : ComponentBase
{
    /// <summary>
    /// Holds the text typed since this field became active; null means nothing has been typed yet.
    /// While it is set, the input ignores later EditValue changes from the parent until
    /// OnParametersSet resets it.
    /// </summary>
    private string _editValue;

    [Parameter]
    public string Label { get; set; } = "";
    
    [Parameter]
    public string DisplayValue { get; set; } = "";
    
    [Parameter]
    public string EditValue { get; set; } = "";
    
    [Parameter]
    public ConfigValueSource Source { get; set; }
    
    [Parameter]
    public string LabelTooltip { get; set; }
    
    [Parameter]
    public string OptionHelpKey { get; set; }
    
    [Parameter]
    public string OptionHelpAnchorId { get; set; }

    [Parameter]
    public string ReadonlyBadgeAnchorId { get; set; }
    
    [Parameter]
    public object RawValue { get; set; }
    
    [Parameter]
    public bool ShowEditableBadge { get; set; }
    
    [Parameter]
    public bool HasPendingChange { get; set; }
    
    [Parameter]
    public bool IsActive { get; set; }
    
    [Parameter]
    public bool IsCapabilityDisabled { get; set; }
    
    [Parameter]
    public string CapabilityDisabledReason { get; set; }
    
    [Parameter]
    public string FieldKey { get; set; } = "";
    
    [Parameter]
    public EventCallback<string> DisplayValueChanged { get; set; }
    
    [Parameter]
    public EventCallback<string> OnBlur { get; set; }
    
    [Parameter]
    public EventCallback OnConfirmRequested { get; set; }
    
    [Parameter]
    public EventCallback OnCancelRequested { get; set; }
    
    [Parameter]
    public EventCallback OnRevertRequested { get; set; }

    [CascadingParameter]
    public EffectiveConfigDisplayMode DisplayMode { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OptionHelpLabel>(0);
        builder.AddComponentParameter(1, "AnchorId", OptionHelpAnchorId ?? "");
        builder.AddComponentParameter(2, "HelpKey", OptionHelpKey);
        builder.AddComponentParameter(3, "OptionLabel", Label);
        // An explicit LabelTooltip takes precedence; otherwise the source's read-only tooltip is
        // used, and when both are null no title is set.
        builder.AddComponentParameter(4, "Title", LabelTooltip ?? Source?.GetReadOnlyTooltip());
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(labelBuilder =>
        {
            labelBuilder.OpenElement(6, "strong");
            labelBuilder.AddContent(7, Label);
            labelBuilder.AddContent(8, ":");
            labelBuilder.CloseElement();
        }));
        builder.CloseComponent();

        // Computed once for both branches: outside edit mode, or with a null or empty anchor, the
        // badge stays non-interactive.
        var isInteractive = DisplayMode == EffectiveConfigDisplayMode.Edit && !string.IsNullOrEmpty(ReadonlyBadgeAnchorId);

        // All four conditions must hold for the input to appear. For example, in edit mode with
        // the field active but the capability disabled, the plain-text branch renders, and its
        // badge still gets the disabled flag and reason. A null Source counts as editable.
        if (DisplayMode == EffectiveConfigDisplayMode.Edit && IsActive && Source?.IsReadOnly != true && !IsCapabilityDisabled)
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "ec-field-value");
            // Clicks on the input or badge do not reach click handlers on enclosing elements.
            builder.AddEventStopPropagationAttribute(11, "onclick", true);
            builder.OpenElement(12, "input");
            builder.AddAttribute(13, "type", "text");
            builder.AddAttribute(14, "class", "form-control form-control-sm");
            // The placeholder is looked up by the option label, with "Value" used when no entry
            // exists.
            builder.AddAttribute(15, "placeholder", DnsmasqOptionPlaceholders.Get(Label) ?? "Value");
            // The buffered text is preferred, so the input keeps showing what was typed even if
            // the parent has not yet echoed it back through EditValue.
            builder.AddAttribute(16, "value", _editValue ?? EditValue);
            // oninput fires on every keystroke, not only on commit, so the parent sees each
            // intermediate value.
            builder.AddAttribute(17, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnValueInput));
            builder.AddAttribute(18, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnInputBlur));
            builder.CloseElement();
            builder.AddMarkupContent(19, "\n        ");
            builder.OpenComponent<OptionStateBadge>(20);
            builder.AddComponentParameter(21, "AnchorId", ReadonlyBadgeAnchorId ?? "");
            builder.AddComponentParameter(22, "Source", Source);
            builder.AddComponentParameter(23, "OptionName", Label);
            // The raw object is preferred for the badge, and DisplayValue is used only when
            // RawValue is null.
            builder.AddComponentParameter(24, "Value", RawValue ?? DisplayValue);
            builder.AddComponentParameter(25, "IsInteractive", isInteractive);
            builder.AddComponentParameter(26, "ShowEditableBadge", ShowEditableBadge);
            builder.AddComponentParameter(27, "HasPendingChange", HasPendingChange);
            builder.AddComponentParameter(28, "EditableAsButton", true);
            builder.AddComponentParameter(29, "FieldKey", FieldKey);
            // The badge parameters match the plain-text branch except for this flag, which is
            // false there.
            builder.AddComponentParameter(30, "IsActiveEditor", true);
            builder.AddComponentParameter(31, "IsCapabilityDisabled", IsCapabilityDisabled);
            builder.AddComponentParameter(32, "CapabilityDisabledReason", CapabilityDisabledReason);
            builder.AddComponentParameter(33, "OnConfirmRequested", OnConfirmRequested);
            builder.AddComponentParameter(34, "OnCancelRequested", OnCancelRequested);
            builder.AddComponentParameter(35, "OnRevertRequested", OnRevertRequested);
            builder.CloseComponent();
            builder.CloseElement();
            // Returning here skips the plain-text branch. The two branches use separate sequence
            // ranges (9–35 and 36–55), so switching modes replaces the content instead of diffing
            // one branch against the other.
            return;
        }

        builder.OpenElement(36, "span");
        builder.AddAttribute(37, "class", "ec-field-value");
        builder.AddContent(38, DisplayValue);
        builder.AddMarkupContent(39, "\n        ");
        builder.OpenComponent<OptionStateBadge>(40);
        builder.AddComponentParameter(41, "AnchorId", ReadonlyBadgeAnchorId ?? "");
        builder.AddComponentParameter(42, "Source", Source);
        builder.AddComponentParameter(43, "OptionName", Label);
        builder.AddComponentParameter(44, "Value", RawValue ?? DisplayValue);
        builder.AddComponentParameter(45, "IsInteractive", isInteractive);
        builder.AddComponentParameter(46, "ShowEditableBadge", ShowEditableBadge);
        builder.AddComponentParameter(47, "HasPendingChange", HasPendingChange);
        builder.AddComponentParameter(48, "EditableAsButton", true);
        builder.AddComponentParameter(49, "FieldKey", FieldKey);
        builder.AddComponentParameter(50, "IsActiveEditor", false);
        builder.AddComponentParameter(51, "IsCapabilityDisabled", IsCapabilityDisabled);
        builder.AddComponentParameter(52, "CapabilityDisabledReason", CapabilityDisabledReason);
        builder.AddComponentParameter(53, "OnConfirmRequested", OnConfirmRequested);
        builder.AddComponentParameter(54, "OnCancelRequested", OnCancelRequested);
        builder.AddComponentParameter(55, "OnRevertRequested", OnRevertRequested);
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Reset buffered input when leaving edit mode or this field so stray text never leaks
        // into the view-mode HTML or the next edit.
        if (DisplayMode != EffectiveConfigDisplayMode.Edit || !IsActive)
        {
            _editValue = null;
        }
    }

    private async Task OnValueInput(ChangeEventArgs e)
    {
        // A null event value becomes "". The buffer is set before the callback runs, so any
        // re-render it triggers already shows the new text.
        var newValue = e.Value?.ToString() ?? "";
        _editValue = newValue;
        // Invoking a callback with no delegate completes without doing anything, so typing still
        // updates the buffer when the parent is not listening.
        await DisplayValueChanged.InvokeAsync(newValue);
    }

    private async Task OnInputBlur(FocusEventArgs _)
    {
        // Without a listener, a blur does nothing. With one, the listener gets the typed text, or
        // the unchanged EditValue if nothing was typed.
        if (OnBlur.HasDelegate)
        {
            await OnBlur.InvokeAsync(_editValue ?? EditValue);
        }
    }
}
