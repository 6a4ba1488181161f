/*
 * Shows a string setting limited to net or host, as a select with a not-set option when editable
 * and as text otherwise. From the select, only the exact values net and host, or null for not set,
 * are ever sent to NotifyValueChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.EffectiveConfig.CustomDisplays;

public class LocalServiceDisplay : EffectiveConfigValueDisplayBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (IsActiveEditor && Descriptor.GetSource()?.IsReadOnly != true)
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "class", "form-select form-select-sm");
            builder.AddAttribute(2, "style", "max-width: 10rem;");
            // A null or non-string value becomes an empty value, which matches the not-set option.
            builder.AddAttribute(3, "value", GetEffectiveDisplayValue() as string ?? "");
            builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
            builder.AddAttribute(5, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnCommitRequested));
            builder.OpenElement(6, "option");
            builder.AddAttribute(7, "value");
            builder.AddContent(8, "(not set)");
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n        ");
            builder.OpenElement(10, "option");
            builder.AddAttribute(11, "value", "net");
            builder.AddContent(12, "net");
            builder.CloseElement();
            builder.AddMarkupContent(13, "\n        ");
            builder.OpenElement(14, "option");
            builder.AddAttribute(15, "value", "host");
            builder.AddContent(16, "host");
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        string? s = GetEffectiveDisplayValue() as string;
        string text;
        if (string.IsNullOrEmpty(s))
        {
            text = "(not set)";
        }
        else
        {
            // Net or host in any case or padding is shown trimmed but keeps its stored casing, so
            // " Host " shows as "Host". Any other string is shown exactly as stored.
            string trimmed = s.Trim().ToLowerInvariant();
            text = trimmed is "net" or "host" ? s.Trim() : s;
        }
        builder.AddContent(17, text);
    }

    private async Task OnChange(ChangeEventArgs e)
    {
        string? raw = e.Value?.ToString()?.Trim();
        // The check is case-sensitive after trimming, so the empty option and anything other than
        // net or host both become null.
        object? value = string.IsNullOrEmpty(raw) ? null : (raw == "net" || raw == "host") ? raw : null;
        await NotifyValueChanged(value);
    }
}
