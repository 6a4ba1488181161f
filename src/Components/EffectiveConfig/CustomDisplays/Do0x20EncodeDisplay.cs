/*
 * Shows the 0x20-encode option as a switch while it is being edited, and as the text Enabled or
 * Disabled otherwise. Any state other than an explicit Enabled reads as Disabled. OnParametersSet
 * takes a snapshot of the state before editing starts. When the switch is unchecked, that snapshot
 * or a pending change's old value decides between Disabled and unset.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Components.EffectiveConfig.CustomDisplays;

/// <summary>
/// Tri-state display for 0x20-encode (explicit true/false/unset).
/// </summary>
public class Do0x20EncodeDisplay : EffectiveConfigValueDisplayBase
{
    /// <summary>
    /// Captured while the field is not being edited and on the first parameter pass of an edit
    /// session, then held fixed so that unchecking can tell whether the option began unset.
    /// </summary>
    private ExplicitToggleState _stateAtActivation;
    private bool _wasActiveEditor;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A read-only source skips the switch and falls through to the plain text below, even when
        // this field is the active editor.
        if (IsActiveEditor)
        {
            var source = Descriptor.GetSource();
            if (source?.IsReadOnly != true)
            {
                var state = GetState();
                var isChecked = state == ExplicitToggleState.Enabled;
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "form-check form-switch ec-effective-switch");
                builder.OpenElement(2, "input");
                builder.AddAttribute(3, "type", "checkbox");
                builder.AddAttribute(4, "class", "form-check-input");
                builder.AddAttribute(5, "checked", isChecked);
                builder.AddAttribute(6, "aria-label", "Enable " + Descriptor.OptionName);
                builder.AddAttribute(7, "title", "Set " + Descriptor.OptionName);
                builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCheckedChange));
                builder.AddAttribute(9, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnCommitRequested));
                builder.CloseElement();
                builder.CloseElement();
                return;
            }
        }

        builder.AddContent(10, GetState() == ExplicitToggleState.Enabled ? "Enabled" : "Disabled");
    }

    private ExplicitToggleState GetState()
    {
        var raw = GetEffectiveDisplayValue();
        // Any value that is not an ExplicitToggleState, including null, counts as Default (unset).
        return raw is ExplicitToggleState s ? s : ExplicitToggleState.Default;
    }

    protected override void OnParametersSet()
    {
        if (!IsActiveEditor)
            _stateAtActivation = GetState();
        else if (!_wasActiveEditor)
            _stateAtActivation = GetState();

        _wasActiveEditor = IsActiveEditor;
    }

    private async Task OnCheckedChange(ChangeEventArgs e)
    {
        if (e.Value is bool and true)
        {
            await NotifyValueChanged(ExplicitToggleState.Enabled);
            return;
        }

        // Unchecking first looks for a draft change to this same section and option, matched
        // case-insensitively, and restores its OldValue, so switching on and off returns to the
        // recorded earlier state.
        var oldValue = Session?.Draft.PendingChanges
            .OfType<DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig.PendingOptionChange>()
            .FirstOrDefault(c =>
                string.Equals(c.SectionId, Descriptor.SectionId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(c.OptionName, Descriptor.OptionName, StringComparison.OrdinalIgnoreCase))
            ?.OldValue;

        if (oldValue is ExplicitToggleState prior)
        {
            await NotifyValueChanged(prior);
            return;
        }

        // With no such record, the snapshot decides: an option that began unset returns to
        // Default, and one that began Enabled or Disabled becomes an explicit Disabled.
        await NotifyValueChanged(_stateAtActivation == ExplicitToggleState.Default
            ? ExplicitToggleState.Default
            : ExplicitToggleState.Disabled);
    }
}
