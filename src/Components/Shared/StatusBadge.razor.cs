/*
 * Renders a status badge either as a clickable button or as a plain span, with Bootstrap badge
 * classes chosen from its kind plus any extra classes. In button mode it wires click and
 * mouse-leave callbacks, stops click propagation unless StopPropagation is false, and can prevent
 * the mousedown default action. Both modes fill the element through RenderContent: child content
 * takes precedence, then an icon with visually hidden text, then the text alone.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.Shared;

public class StatusBadge : ComponentBase
{
    private const string ScopeAttribute = "b-z3uru4q35r";

    [Parameter]
    public StatusBadgeKind Kind { get; set; }

    [Parameter]
    public string Text { get; set; } = "";

    [Parameter]
    public bool Clickable { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? AriaLabel { get; set; }

    [Parameter]
    public string? Id { get; set; }

    [Parameter]
    public string? IconClass { get; set; }

    [Parameter]
    public bool PreventBlurOnMouseDown { get; set; }

    [Parameter]
    public bool StopPropagation { get; set; } = true;

    [Parameter]
    public EventCallback OnClick { get; set; }

    [Parameter]
    public EventCallback OnMouseLeave { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    private string CssClass
    {
        get
        {
            var kindClass = Kind switch
            {
                StatusBadgeKind.Managed => "bg-primary",
                StatusBadgeKind.SourceMain => "bg-secondary",
                StatusBadgeKind.SourceInclude => "bg-secondary",
                StatusBadgeKind.Editable => "bg-primary",
                StatusBadgeKind.ReadOnly => "bg-secondary",
                StatusBadgeKind.Pending => "bg-warning text-dark",
                StatusBadgeKind.ActionOk => "bg-success",
                StatusBadgeKind.ActionCancel => "bg-secondary",
                StatusBadgeKind.ActionRevert => "bg-danger",
                StatusBadgeKind.NeutralPill => "bg-light text-dark border rounded-pill",
                _ => "bg-secondary"
            };
            // Trim drops the trailing space when Class is null or empty; e.g. Pending with Class
            // "ms-1" gives "badge status-badge bg-warning text-dark ms-1", and Managed with no
            // Class gives "badge status-badge bg-primary".
            return $"badge status-badge {kindClass} {Class}".Trim();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Disabled, AriaLabel, the event callbacks and the propagation options are only applied in
        // this button branch; the span ignores them.
        if (Clickable)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", CssClass);
            builder.AddAttribute(3, "title", Title);
            // Without an explicit AriaLabel the visible Text serves as the accessible name.
            builder.AddAttribute(4, "aria-label", AriaLabel ?? Text);
            // A false value leaves the disabled attribute off the rendered button.
            builder.AddAttribute(5, "disabled", Disabled);
            // Passing null instead of an empty string leaves the id attribute off rather than
            // rendering an empty id.
            builder.AddAttribute(6, "id", string.IsNullOrEmpty(Id) ? null : Id);
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            builder.AddEventStopPropagationAttribute(8, "onclick", StopPropagation);
            // When enabled, the default mousedown action is suppressed, so clicking the badge does
            // not move focus away from the element that currently has it.
            builder.AddEventPreventDefaultAttribute(9, "onmousedown", PreventBlurOnMouseDown);
            builder.AddAttribute(10, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseLeave));
            builder.AddAttribute(11, ScopeAttribute);
            // The region gives RenderContent its own sequence numbering, so its numbers 0 to 10 do
            // not clash with this element's.
            builder.OpenRegion(12);
            RenderContent(builder);
            builder.CloseRegion();
            builder.CloseElement();
            return;
        }

        // Sequence numbers start at 20 so the span branch's frames stay distinct from the button
        // branch's.
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", CssClass);
        builder.AddAttribute(22, "title", Title);
        builder.AddAttribute(23, "id", string.IsNullOrEmpty(Id) ? null : Id);
        builder.AddAttribute(24, ScopeAttribute);
        builder.OpenRegion(25);
        RenderContent(builder);
        builder.CloseRegion();
        builder.CloseElement();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        // When ChildContent is null this adds nothing and one of the fallbacks below renders
        // instead.
        builder.AddContent(0, ChildContent);
        // An icon replaces the visible text only when IconClass has non-whitespace content; the
        // text is still rendered in a visually hidden span so screen readers get a label.
        if (ChildContent == null && !string.IsNullOrWhiteSpace(IconClass))
        {
            builder.OpenElement(1, "i");
            builder.AddAttribute(2, "class", IconClass);
            builder.AddAttribute(3, "aria-hidden", "true");
            builder.AddAttribute(4, ScopeAttribute);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\n            ");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "visually-hidden");
            builder.AddAttribute(8, ScopeAttribute);
            builder.AddContent(9, Text);
            builder.CloseElement();
        }
        else if (ChildContent == null)
        {
            builder.AddContent(10, Text);
        }
    }
}
