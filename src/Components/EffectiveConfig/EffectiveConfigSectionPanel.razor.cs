using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.EffectiveConfig;

/// <summary>
/// One collapsible section of fields. The parent owns the open state: clicking the header only
/// reports SectionId through OnToggle, and the panel changes only when the parent passes a new
/// IsOpen.
/// </summary>
public class EffectiveConfigSectionPanel : ComponentBase
{
    [Parameter] public string SectionId { get; set; } = "";
    [Parameter] public string Title { get; set; } = "";
    /// <summary>
    /// Must be set before rendering; a null list throws in the field loop.
    /// </summary>
    [Parameter] public IReadOnlyList<EffectiveConfigFieldDescriptor> Descriptors { get; set; } = null!;
    [Parameter] public bool IsOpen { get; set; }
    [Parameter] public EventCallback<string> OnToggle { get; set; }
    [Parameter] public EffectiveConfigDisplayMode DisplayMode { get; set; } = EffectiveConfigDisplayMode.Normal;
    [Parameter] public bool IsEditMode { get; set; }
    [Parameter] public string? ActiveFieldKey { get; set; }

    private async Task ToggleSection() => await OnToggle.InvokeAsync(SectionId);

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Cascading DisplayMode lets nested field components read it without passing it through
        // each level.
        __builder.OpenComponent<CascadingValue<EffectiveConfigDisplayMode>>(0);
        __builder.AddComponentParameter(1, "Value", DisplayMode);
        __builder.AddComponentParameter(2, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.OpenElement(3, "div");
            __builder2.AddAttribute(4, "class", "ec-section " + (IsOpen ? "ec-section-open" : ""));
            __builder2.OpenElement(5, "button");
            __builder2.AddAttribute(6, "type", "button");
            __builder2.AddAttribute(7, "class", "ec-section-header");
            __builder2.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSection));
            __builder2.AddAttribute(9, "aria-expanded", IsOpen);
            __builder2.OpenElement(10, "span");
            __builder2.AddAttribute(11, "class", "ec-section-title fw-bold");
            __builder2.AddContent(12, Title);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(13, "\n            ");
            __builder2.OpenElement(14, "i");
            __builder2.AddAttribute(15, "class", "bi " + (IsOpen ? "bi-chevron-down" : "bi-chevron-right") + " ec-section-chevron");
            __builder2.AddAttribute(16, "aria-hidden", "true");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(17, "\n        ");
            __builder2.OpenElement(18, "div");
            // A closed section's fields are still rendered; openness only switches CSS classes.
            __builder2.AddAttribute(19, "class", "ec-section-collapse " + (IsOpen ? "ec-section-collapse-open" : ""));
            __builder2.OpenElement(20, "div");
            __builder2.AddAttribute(21, "class", "ec-section-collapse-inner");
            __builder2.OpenElement(22, "div");
            __builder2.AddAttribute(23, "class", "ec-section-body");
            __builder2.OpenElement(24, "ul");
            __builder2.AddAttribute(25, "class", "list-unstyled mb-0");
            foreach (var d in Descriptors)
            {
                // The key pairs section and option, e.g. section "dns" with option "port" gives
                // "dns:port". The same option in two sections gets distinct keys, and
                // ActiveFieldKey must use this format to mark a field active.
                var fieldKey = $"{SectionId}:{d.OptionName}";
                __builder2.OpenComponent<EffectiveConfigFieldDisplay>(26);
                __builder2.AddComponentParameter(27, "Descriptor", d);
                __builder2.AddComponentParameter(28, "FieldKey", fieldKey);
                __builder2.AddComponentParameter(29, "IsEditMode", IsEditMode);
                __builder2.AddComponentParameter(30, "IsActive", ActiveFieldKey == fieldKey);
                __builder2.CloseComponent();
            }
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }
}
