/*
 * Shows a boolean flag option as a switch when it is the active editor and its source is not
 * read-only, and otherwise as the text Enabled or Disabled. Only a boxed true counts as on, so
 * null or a non-bool value shows Disabled. A change sends the checkbox state to
 * NotifyValueChanged, and losing focus calls OnCommitRequested.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.EffectiveConfig.CustomDisplays;

/// <summary>
/// Display for boolean flag config fields.
/// </summary>
public class FlagValueDisplay : EffectiveConfigValueDisplayBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (IsActiveEditor)
        {
            var source = Descriptor.GetSource();
            // A null source is treated as editable; only an explicit IsReadOnly of true blocks the
            // switch.
            if (source?.IsReadOnly != true)
            {
                var rawValue = GetEffectiveDisplayValue();
                var isChecked = rawValue is bool b && b;
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "form-check form-switch ec-effective-switch");
                builder.OpenElement(2, "input");
                builder.AddAttribute(3, "type", "checkbox");
                builder.AddAttribute(4, "class", "form-check-input");
                builder.AddAttribute(5, "checked", isChecked);
                builder.AddAttribute(6, "aria-label", $"Enable {Descriptor.OptionName}");
                builder.AddAttribute(7, "title", $"Set {Descriptor.OptionName}");
                builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCheckedChange));
                builder.AddAttribute(9, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnCommitRequested));
                builder.CloseElement();
                builder.CloseElement();
                return;
            }
        }

        var isOn = GetEffectiveDisplayValue() is bool b2 && b2;
        builder.AddContent(10, isOn ? "Enabled" : "Disabled");
    }

    private async Task OnCheckedChange(ChangeEventArgs e)
    {
        // Any event value other than boolean true, including null, is sent as false.
        var isChecked = e.Value is bool b && b;
        await NotifyValueChanged(isChecked);
    }
}
