/*
 * Renders a scrollable pre block with a caller-given id and placeholder text, and skips later
 * re-renders while Freeze is true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DnsmasqWebUI.Components.Dnsmasq.Logs;

public class LogsPreView : ComponentBase
{
    [Parameter]
    public bool Freeze { get; set; }

    [Parameter]
    public string Id { get; set; } = "";

    [Parameter]
    public string Placeholder { get; set; } = "Connecting…";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers stay constant literals so Blazor's diff can match these frames across
        // renders.
        builder.OpenElement(0, "pre");
        builder.AddAttribute(1, "id", Id);
        builder.AddAttribute(2, "class", "pre-block mb-0");
        builder.AddAttribute(3, "style", "max-height: 24rem;");
        builder.AddContent(4, Placeholder);
        builder.CloseElement();
    }

    protected override bool ShouldRender()
    {
        // Blazor skips this check on the first render, so the placeholder always appears once.
        return !Freeze;
    }
}
