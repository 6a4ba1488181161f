/*
 * Shows one line of text in a code element next to a button that, when clicked, passes the text to
 * a browser-side copyToClipboard function through JS interop. The parameters set the text, extra
 * CSS classes added after the fixed layout classes, and the button's tooltip.
 */
using DnsmasqWebUI.Extensions.Interop;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public class CopyableCodeLine : ComponentBase
{
    [Parameter] public string Text { get; set; } = "";
    [Parameter] public string CssClass { get; set; } = "";
    [Parameter] public string CodeCssClass { get; set; } = "";
    [Parameter] public string CopyTitle { get; set; } = "Copy";
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

    private async Task CopyAsync()
    {
        // A null or empty Text skips the interop call, so clicking the button on an empty line
        // does nothing.
        if (string.IsNullOrEmpty(Text))
        {
            return;
        }
        await JSRuntime.InvokeVoidAsyncSafe("copyToClipboard", CancellationToken.None, Text);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // CssClass is added after a trailing space, so an empty value leaves only the layout
        // classes.
        builder.AddAttribute(1, "class", "d-flex align-items-center gap-1 " + CssClass);
        builder.OpenElement(2, "code");
        builder.AddAttribute(3, "class", "flex-grow-1 text-break " + CodeCssClass);
        builder.AddContent(4, Text);
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n    ");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "class", "btn btn-sm btn-outline-secondary py-0");
        // The callback is bound with this as its receiver, so Blazor re-renders this component
        // after CopyAsync finishes.
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
        builder.AddAttribute(10, "title", CopyTitle);
        // CopyTitle only sets the tooltip above; the visible label is always the fixed text
        // "Copy".
        builder.AddMarkupContent(11, "<i class=\"bi bi-clipboard me-1\" aria-hidden=\"true\"></i>Copy");
        builder.CloseElement();
        builder.CloseElement();
    }
}
