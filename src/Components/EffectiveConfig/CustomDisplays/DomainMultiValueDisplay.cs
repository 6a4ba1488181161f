using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.EffectiveConfig;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Editing.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Components.EffectiveConfig.CustomDisplays;

/// <summary>
/// Domain list field. In editor mode it hands the items to the list editor; otherwise it shows a
/// read-only ordered summary of each value with its source.
/// </summary>
public class DomainMultiValueDisplay : EffectiveConfigMultiValueDisplayBase
{
    /// <summary>
    /// Base id for the read-only badge anchors. It is per instance so that popovers of different
    /// fields never share an element id.
    /// </summary>
    private readonly string _anchorBase = "ec-domain-" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Null when the descriptor is not multi-value. Behavior and Validator are then passed as null.
    /// </summary>
    private EffectiveMultiValueConfigFieldDescriptor? _multiDesc => Context.Descriptor as EffectiveMultiValueConfigFieldDescriptor;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Context.IsActiveEditor)
        {
            __builder.OpenComponent<DomainEffectiveConfigListEditor>(0);
            __builder.AddComponentParameter(1, "SourceItems", EffectiveItems);
            __builder.AddComponentParameter(2, "OptionName", Context.Descriptor.OptionName);
            __builder.AddComponentParameter(3, "ReadonlyBadgeAnchorIdBase", _anchorBase);
            __builder.AddComponentParameter(4, "IsEditMode", Context.IsEditMode);
            // A managed value can be added only in edit mode, the same condition as IsEditMode.
            __builder.AddComponentParameter(5, "AllowAddManagedValue", Context.IsEditMode);
            __builder.AddComponentParameter(6, "FieldKey", Context.FieldKey);
            __builder.AddComponentParameter(7, "Behavior", _multiDesc?.Behavior);
            __builder.AddComponentParameter(8, "Validator", _multiDesc?.Validator);
            __builder.AddComponentParameter(9, "OnValuesChanged", EventCallback.Factory.Create<IReadOnlyList<string>>(this, NotifyValuesChanged));
            __builder.CloseComponent();
            return;
        }

        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "class", "ec-field-value ec-field-value-multi");
        __builder.OpenElement(12, "ol");
        __builder.AddAttribute(13, "class", "ec-field-value-list");
        if (Context.EffectiveItems.Count > 0)
        {
            // The index is added to the base to give each item its own anchor id, for example
            // base-0 and base-1. An id stays the same only while item order stays the same.
            foreach (var (item, index) in Context.EffectiveItems.Select((item, index) => (item, index)))
            {
                var anchorId = $"{_anchorBase}-{index}";
                __builder.OpenElement(14, "li");
                __builder.OpenComponent<EffectiveConfigMultiValueItem>(15);
                __builder.AddComponentParameter(16, "Value", item.Value);
                __builder.AddComponentParameter(17, "DisplayValue", DomainRuleFields.FormatSummary(item.Value));
                __builder.AddComponentParameter(18, "Source", item.Source);
                __builder.AddComponentParameter(19, "OptionName", Context.Descriptor.OptionName);
                __builder.AddComponentParameter(20, "IsEditMode", Context.IsEditMode);
                __builder.AddComponentParameter(21, "ReadonlyBadgeAnchorId", anchorId);
                __builder.AddComponentParameter(22, "FieldKey", Context.FieldKey);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }
        else
        {
            // An empty list still shows one placeholder item, so the list never renders with no
            // rows.
            __builder.AddMarkupContent(23, "<li class=\"ec-multi-list-empty-hint\"><span class=\"text-muted\">(none)</span></li>");
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
