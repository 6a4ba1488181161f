/*
 * Renders an integer setting either as a number input or as read-only text, depending on
 * IsActiveEditor and whether the descriptor's source is read-only. The bounds, default, suffix and
 * unit come from the descriptor only when it is an integer descriptor. Otherwise the input falls
 * back to 0 through int.MaxValue with no default. Each input event sends the typed value to
 * NotifyValueChanged, and focus loss is routed to the base's OnCommitRequested.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.EffectiveConfig.CustomDisplays;

public class IntegerValueDisplay : EffectiveConfigValueDisplayBase
{
    private Models.Dnsmasq.EffectiveConfig.EffectiveIntegerConfigFieldDescriptor? IntDescriptor => Descriptor as Models.Dnsmasq.EffectiveConfig.EffectiveIntegerConfigFieldDescriptor;
    private string? ViewSuffix => IntDescriptor?.ViewSuffix;
    private string? Unit => IntDescriptor?.Unit;
    private int Min => IntDescriptor?.Min ?? 0;
    private int Max => IntDescriptor?.Max ?? int.MaxValue;
    private int? DefaultValue => IntDescriptor?.DefaultValue;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null source counts as editable, since only an IsReadOnly of exactly true blocks the
        // editor.
        if (IsActiveEditor && Descriptor.GetSource()?.IsReadOnly != true)
        {
            // If the stored value is null or not an int, the input opens at DefaultValue, or empty
            // when DefaultValue is null as well.
            int? editValue = GetEffectiveDisplayValue() is int current ? current : DefaultValue;
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "number");
            builder.AddAttribute(2, "class", "form-control form-control-sm");
            builder.AddAttribute(3, "style", "max-width: 8rem;");
            builder.AddAttribute(4, "min", Min);
            builder.AddAttribute(5, "max", Max);
            builder.AddAttribute(6, "value", editValue?.ToString() ?? "");
            builder.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
            builder.AddAttribute(8, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnCommitRequested));
            builder.CloseElement();
            return;
        }

        // A stored non-integer, such as raw text kept by OnInput, also shows as "(not set)" here.
        int? shown = GetEffectiveDisplayValue() is int value ? value : null;
        if (shown is null)
        {
            builder.AddContent(9, "(not set)");
            return;
        }

        // The suffix and unit are written straight after the number with no separator added here,
        // so 30 with unit "s" renders as 30s.
        builder.AddContent(10, shown.Value);
        if (!string.IsNullOrEmpty(ViewSuffix))
            builder.AddContent(11, ViewSuffix);
        if (!string.IsNullOrEmpty(Unit))
            builder.AddContent(12, Unit);
    }

    private async Task OnInput(ChangeEventArgs e)
    {
        string? raw = e.Value?.ToString();
        object? value = null;
        // Blank input sends null, while text that int.TryParse rejects is passed on as the raw
        // string instead of being dropped.
        if (!string.IsNullOrWhiteSpace(raw))
            if (int.TryParse(raw, out var x))
                value = x;
            else
                value = raw;
        await NotifyValueChanged(value);
    }

}
