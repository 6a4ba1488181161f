/*
 * Shows a domain option's values either as an editable list or as a read-only ordered list. When
 * the field is the active editor, DomainEffectiveConfigListEditor receives the items, the edit
 * flags, the descriptor's behavior and validator, and a callback into NotifyValuesChanged.
 * Otherwise each effective item becomes an entry that shows a summary from
 * DomainRuleFields.FormatSummary with its raw value and source. An empty list shows a (none) hint.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.EffectiveConfig;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Editing.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Components.EffectiveConfig.CustomDisplays;

public class DomainMultiValueDisplay : EffectiveConfigMultiValueDisplayBase
{
    /// <summary>
    /// Eight hex digits of a fresh Guid keep anchor ids distinct between instances on one page.
    /// Items append their index, so the third item's anchor is this prefix followed by -2.
    /// </summary>
    private readonly string _anchorBase = "ec-domain-" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Null when the descriptor is not a multi-value descriptor, in which case the editor receives
    /// a null Behavior and Validator.
    /// </summary>
    private EffectiveMultiValueConfigFieldDescriptor? _multiDesc => Context.Descriptor as EffectiveMultiValueConfigFieldDescriptor;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Context.IsActiveEditor)
        {
            builder.OpenComponent<DomainEffectiveConfigListEditor>(0);
            builder.AddComponentParameter(1, "SourceItems", EffectiveItems);
            builder.AddComponentParameter(2, "OptionName", Context.Descriptor.OptionName);
            builder.AddComponentParameter(3, "ReadonlyBadgeAnchorIdBase", _anchorBase);
            builder.AddComponentParameter(4, "IsEditMode", Context.IsEditMode);
            // Adding managed values is allowed exactly when the page is in edit mode.
            builder.AddComponentParameter(5, "AllowAddManagedValue", Context.IsEditMode);
            builder.AddComponentParameter(6, "FieldKey", Context.FieldKey);
            builder.AddComponentParameter(7, "Behavior", _multiDesc?.Behavior);
            builder.AddComponentParameter(8, "Validator", _multiDesc?.Validator);
            builder.AddComponentParameter(9, "OnValuesChanged", EventCallback.Factory.Create<IReadOnlyList<string>>(this, NotifyValuesChanged));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "ec-field-value ec-field-value-multi");
        builder.OpenElement(12, "ol");
        builder.AddAttribute(13, "class", "ec-field-value-list");
        if (Context.EffectiveItems.Count > 0)
        {
            // The sequence numbers repeat on each pass, as Blazor expects inside loops. With no
            // key set, entries are matched by position.
            foreach (var (item, index) in Context.EffectiveItems.Select((item, index) => (item, index)))
            {
                var anchorId = $"{_anchorBase}-{index}";
                builder.OpenElement(14, "li");
                builder.OpenComponent<EffectiveConfigMultiValueItem>(15);
                builder.AddComponentParameter(16, "Value", item.Value);
                builder.AddComponentParameter(17, "DisplayValue", DomainRuleFields.FormatSummary(item.Value));
                builder.AddComponentParameter(18, "Source", item.Source);
                builder.AddComponentParameter(19, "OptionName", Context.Descriptor.OptionName);
                builder.AddComponentParameter(20, "IsEditMode", Context.IsEditMode);
                builder.AddComponentParameter(21, "ReadonlyBadgeAnchorId", anchorId);
                builder.AddComponentParameter(22, "FieldKey", Context.FieldKey);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        else
        {
            builder.AddMarkupContent(23, "<li class=\"ec-multi-list-empty-hint\"><span class=\"text-muted\">(none)</span></li>");
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
