using DnsmasqWebUI.Extensions.Interop;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace DnsmasqWebUI.Components.EffectiveConfig;

/// <summary>
/// Renders one line of text in a code element with a button that copies that text to the clipboard.
/// </summary>
public class CopyableCodeLine : ComponentBase
{
    [Parameter] public string Text { get; set; } = "";
    [Parameter] public string CssClass { get; set; } = "";
    [Parameter] public string CodeCssClass { get; set; } = "";
    [Parameter] public string CopyTitle { get; set; } = "Copy";
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

    private async Task CopyAsync()
    {
        // Null or empty text skips the script call, so Copy on a blank line does nothing.
        if (string.IsNullOrEmpty(Text))
        {
            return;
        }
        await JSRuntime.InvokeVoidAsyncSafe("copyToClipboard", CancellationToken.None, Text);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "d-flex align-items-center gap-1 " + CssClass);
        __builder.OpenElement(2, "code");
        __builder.AddAttribute(3, "class", "flex-grow-1 text-break " + CodeCssClass);
        __builder.AddContent(4, Text);
        __builder.CloseElement();
        __builder.AddMarkupContent(5, "\n    ");
        __builder.OpenElement(6, "button");
        __builder.AddAttribute(7, "type", "button");
        __builder.AddAttribute(8, "class", "btn btn-sm btn-outline-secondary py-0");
        __builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
        __builder.AddAttribute(10, "title", CopyTitle);
        // The visible label is always "Copy"; CopyTitle only sets the hover tooltip.
        __builder.AddMarkupContent(11, "<i class=\"bi bi-clipboard me-1\" aria-hidden=\"true\"></i>Copy");
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
