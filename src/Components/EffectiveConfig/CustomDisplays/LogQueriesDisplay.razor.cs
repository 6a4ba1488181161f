/*
 * Edits a five-state setting stored as null for Off, an empty string for plain On, and extra,
 * proto or auth for the variants. GetEditValue maps the stored value to an option value for the
 * select, and GetViewText maps it to a label for read-only display. OnChange maps the chosen
 * option back to the stored form before calling NotifyValueChanged. All three mappings must stay
 * in step, because Off and plain On differ only as null versus empty string.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.EffectiveConfig.CustomDisplays;

public class LogQueriesDisplay : EffectiveConfigValueDisplayBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (IsActiveEditor && Descriptor.GetSource()?.IsReadOnly != true)
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "class", "form-select form-select-sm");
            builder.AddAttribute(2, "style", "max-width: 12rem;");
            builder.AddAttribute(3, "value", GetEditValue());
            builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
            builder.AddAttribute(5, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnCommitRequested));
            builder.OpenElement(6, "option");
            builder.AddAttribute(7, "value");
            builder.AddContent(8, "Off");
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n        ");
            builder.OpenElement(10, "option");
            builder.AddAttribute(11, "value", "on");
            builder.AddContent(12, "On");
            builder.CloseElement();
            builder.AddMarkupContent(13, "\n        ");
            builder.OpenElement(14, "option");
            builder.AddAttribute(15, "value", "extra");
            builder.AddContent(16, "On (extra)");
            builder.CloseElement();
            builder.AddMarkupContent(17, "\n        ");
            builder.OpenElement(18, "option");
            builder.AddAttribute(19, "value", "proto");
            builder.AddContent(20, "On (proto)");
            builder.CloseElement();
            builder.AddMarkupContent(21, "\n        ");
            builder.OpenElement(22, "option");
            builder.AddAttribute(23, "value", "auth");
            builder.AddContent(24, "On (auth)");
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.AddContent(25, GetViewText());
    }

    private string GetEditValue()
    {
        // A non-string stored value casts to null and so opens the editor at Off.
        string? s = GetEffectiveDisplayValue() as string;
        // Null selects Off; the empty string stored for plain "on" opens the editor at On.
        if (s is null) return "";
        string trimmed = s.Trim().ToLowerInvariant();
        // Any other non-null string, such as "" or "yes", opens at On, and casing and padding are
        // dropped, so " Proto " selects proto.
        return trimmed is "extra" or "proto" or "auth" ? trimmed : "on";
    }

    private string GetViewText()
    {
        string? s = GetEffectiveDisplayValue() as string;
        // As in GetEditValue, only null reads as Off in the view.
        if (s is null) return "Off";
        string trimmed = s.Trim().ToLowerInvariant();
        // Unrecognised strings fall through to plain On, matching GetEditValue.
        return trimmed switch
        {
            "extra" => "On (extra)",
            "proto" => "On (proto)",
            "auth" => "On (auth)",
            _ => "On",
        };
    }

    private async Task OnChange(ChangeEventArgs e)
    {
        string? raw = e.Value?.ToString()?.Trim()?.ToLowerInvariant();
        // Mapping on to an empty string is what keeps it distinct from Off's null, and an
        // unrecognised option value also maps to null, which reads back as Off.
        object? value = raw switch
        {
            "" or "off" => null,
            "on" => "",
            "extra" => "extra",
            "proto" => "proto",
            "auth" => "auth",
            _ => null
        };
        await NotifyValueChanged(value);
    }
}
