/*
 * Renders one value of a multi-value option as a span with the item's text, followed by a state
 * badge for that single value. Each item gets its own source, raw value and anchor id, so every
 * list entry carries its own badge.
 */
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public class EffectiveConfigMultiValueItem : ComponentBase
{
    [Parameter]
    public string DisplayValue { get; set; }
    
    [Parameter]
    public string Value { get; set; } = "";
    
    [Parameter]
    public string OptionName { get; set; } = "";
    
    [Parameter]
    public ConfigValueSource Source { get; set; }

    [Parameter]
    public bool IsEditMode { get; set; }

    [Parameter]
    public string ReadonlyBadgeAnchorId { get; set; }
    
    [Parameter]
    public string FieldKey { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ec-field-value-item");
        // When Source is null the title is null, and Blazor omits an attribute whose value is
        // null, so no tooltip appears.
        builder.AddAttribute(2, "title", Source?.GetReadOnlyTooltip());
        // DisplayValue has no default, so when it is not supplied the raw Value is shown; the
        // badge below always receives the raw Value.
        builder.AddContent(3, DisplayValue ?? Value);
        builder.AddMarkupContent(4, "\n    ");
        builder.OpenComponent<OptionStateBadge>(5);
        builder.AddComponentParameter(6, "AnchorId", ReadonlyBadgeAnchorId ?? "");
        builder.AddComponentParameter(7, "Source", Source);
        builder.AddComponentParameter(8, "OptionName", OptionName);
        builder.AddComponentParameter(9, "Value", Value);
        // The badge is interactive only in edit mode with a non-empty anchor. The row passes ""
        // when its anchor base is null, so those items' badges stay inert.
        builder.AddComponentParameter(10, "IsInteractive", IsEditMode && !string.IsNullOrEmpty(ReadonlyBadgeAnchorId));
        // A null Source makes the comparison null, which is not true, so a value without a source
        // counts as editable.
        builder.AddComponentParameter(11, "ShowEditableBadge", Source?.IsReadOnly != true);
        builder.AddComponentParameter(12, "EditableAsButton", true);
        builder.AddComponentParameter(13, "FieldKey", FieldKey);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
