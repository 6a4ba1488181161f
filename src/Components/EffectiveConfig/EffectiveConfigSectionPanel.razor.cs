/*
 * Renders one collapsible section: a header button with the title and a chevron, and a body that
 * lists an EffectiveConfigFieldDisplay for each descriptor. The whole block sits inside a
 * CascadingValue, so nested components can receive DisplayMode without explicit parameters. The
 * panel keeps no open state of its own. IsOpen comes from the parent, and a header click only
 * reports SectionId through OnToggle. Each field gets a key built from the section id and the
 * option name, and that key is compared with ActiveFieldKey to mark the active field.
 */
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public class EffectiveConfigSectionPanel : ComponentBase
{
    [Parameter] public string SectionId { get; set; } = "";
    [Parameter] public string Title { get; set; } = "";
    /// <summary>
    /// The parent must supply Descriptors. It defaults to null and is iterated without a check.
    /// </summary>
    [Parameter] public IReadOnlyList<EffectiveConfigFieldDescriptor> Descriptors { get; set; } = null!;
    [Parameter] public bool IsOpen { get; set; }
    [Parameter] public EventCallback<string> OnToggle { get; set; }
    [Parameter] public EffectiveConfigDisplayMode DisplayMode { get; set; } = EffectiveConfigDisplayMode.Normal;
    [Parameter] public bool IsEditMode { get; set; }
    [Parameter] public string? ActiveFieldKey { get; set; }

    /// <summary>
    /// Only notifies the parent. The panel changes between open and closed only when the parent
    /// passes a new IsOpen.
    /// </summary>
    private async Task ToggleSection() => await OnToggle.InvokeAsync(SectionId);

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<EffectiveConfigDisplayMode>>(0);
        builder.AddComponentParameter(1, "Value", DisplayMode);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)((childBuilder) => {
            childBuilder.OpenElement(3, "div");
            // The modifier classes ec-section-open and ec-section-collapse-open are the only
            // things that switch the look; when closed, a trailing space is left in the class
            // value.
            childBuilder.AddAttribute(4, "class", "ec-section " + (IsOpen ? "ec-section-open" : ""));
            childBuilder.OpenElement(5, "button");
            childBuilder.AddAttribute(6, "type", "button");
            childBuilder.AddAttribute(7, "class", "ec-section-header");
            childBuilder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSection));
            // aria-expanded follows IsOpen, so assistive technology reports whether the section is
            // expanded.
            childBuilder.AddAttribute(9, "aria-expanded", IsOpen);
            childBuilder.OpenElement(10, "span");
            childBuilder.AddAttribute(11, "class", "ec-section-title fw-bold");
            childBuilder.AddContent(12, Title);
            childBuilder.CloseElement();
            childBuilder.AddMarkupContent(13, "\n            ");
            childBuilder.OpenElement(14, "i");
            childBuilder.AddAttribute(15, "class", "bi " + (IsOpen ? "bi-chevron-down" : "bi-chevron-right") + " ec-section-chevron");
            childBuilder.AddAttribute(16, "aria-hidden", "true");
            childBuilder.CloseElement();
            childBuilder.CloseElement();
            childBuilder.AddMarkupContent(17, "\n        ");
            childBuilder.OpenElement(18, "div");
            // The body is rendered even while closed, and collapsing depends only on this class.
            // The field components therefore stay in the render tree while hidden.
            childBuilder.AddAttribute(19, "class", "ec-section-collapse " + (IsOpen ? "ec-section-collapse-open" : ""));
            childBuilder.OpenElement(20, "div");
            childBuilder.AddAttribute(21, "class", "ec-section-collapse-inner");
            childBuilder.OpenElement(22, "div");
            childBuilder.AddAttribute(23, "class", "ec-section-body");
            childBuilder.OpenElement(24, "ul");
            childBuilder.AddAttribute(25, "class", "list-unstyled mb-0");
            foreach (var d in Descriptors)
            {
                // For example, section "dns" with option "cache-size" gives "dns:cache-size". The
                // same option in two sections gets two distinct keys, and ActiveFieldKey must use
                // this same format for a field to be marked active.
                var fieldKey = $"{SectionId}:{d.OptionName}";
                childBuilder.OpenComponent<EffectiveConfigFieldDisplay>(26);
                childBuilder.AddComponentParameter(27, "Descriptor", d);
                childBuilder.AddComponentParameter(28, "FieldKey", fieldKey);
                childBuilder.AddComponentParameter(29, "IsEditMode", IsEditMode);
                // This is an ordinal string comparison, so a null ActiveFieldKey marks no field as
                // active.
                childBuilder.AddComponentParameter(30, "IsActive", ActiveFieldKey == fieldKey);
                childBuilder.CloseComponent();
            }
            childBuilder.CloseElement();
            childBuilder.CloseElement();
            childBuilder.CloseElement();
            childBuilder.CloseElement();
            childBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
