/*
 * Edits a port in a number input bounded to 1 through 65535, or shows it as text with a note for
 * the default DNS port. Input that is not an integer within that range is sent to
 * NotifyValueChanged as null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.EffectiveConfig.CustomDisplays;

public class PortValueDisplay : EffectiveConfigValueDisplayBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (IsActiveEditor && Descriptor.GetSource()?.IsReadOnly != true)
        {
            // When no integer is stored, the input opens at 53, so an unset port appears as 53 in
            // the editor but as "(not set)" in the view.
            int editPort = GetEffectiveDisplayValue() is int current ? current : 53;
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "number");
            builder.AddAttribute(2, "class", "form-control form-control-sm");
            builder.AddAttribute(3, "style", "max-width: 6rem;");
            builder.AddAttribute(4, "min", "1");
            builder.AddAttribute(5, "max", "65535");
            builder.AddAttribute(6, "value", editPort);
            builder.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPortInput));
            builder.AddAttribute(8, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnCommitRequested));
            builder.CloseElement();
            return;
        }

        // The "(default DNS port)" note follows port 53 only.
        builder.AddContent(9, GetEffectiveDisplayValue() is int port ? (port == 53 ? $"{port} (default DNS port)" : $"{port}") : "(not set)");
    }

    private async Task OnPortInput(ChangeEventArgs e)
    {
        string? raw = e.Value?.ToString();
        // For example, "0", "70000" and an empty box all send null.
        if (int.TryParse(raw, out var port) && port >= 1 && port <= 65535)
            await NotifyValueChanged(port);
        else
            await NotifyValueChanged(null);
    }
}
