/*
 * Renders one multi-value option as a list row: a label row with the help label and an optional
 * row-level badge, then either the inline list editor or a read-only ordered list of values. Every
 * decision comes from the Context parameter, which supplies the descriptor, the items, the edit
 * flags and the field key. Edits go out through ItemsChanged, which is handed straight to the list
 * editor, and confirm, cancel and revert requests from the badge are forwarded to the parent. The
 * row keeps no state of its own between renders.
 */
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Editing.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public class EffectiveConfigMultiValueRow : ComponentBase
{
    /// <summary>
    /// The "as" cast yields null for other descriptor kinds, so the editor then gets a null
    /// Behavior and a null Validator instead of the row throwing.
    /// </summary>
    private EffectiveMultiValueConfigFieldDescriptor MultiDesc =>
        Context.Descriptor as EffectiveMultiValueConfigFieldDescriptor;

    [Parameter]
    public EffectiveConfigMultiDisplayContext Context { get; set; }

    [Parameter]
    public string LabelTooltip { get; set; }
    
    [Parameter]
    public string OptionHelpKey { get; set; }
    
    [Parameter]
    public string OptionHelpAnchorId { get; set; }
    
    // Base for per-item badge anchors (view mode). Each item appends "-<index>" to get
    // its own hover-popup slot — see EffectiveConfigMultiValueItem.
    [Parameter]
    public string ReadonlyBadgeAnchorIdBase { get; set; }
    
    [Parameter]
    public EventCallback<IReadOnlyList<string>> ItemsChanged { get; set; }
    
    [Parameter]
    public EventCallback OnConfirmRequested { get; set; }
    
    [Parameter]
    public EventCallback OnCancelRequested { get; set; }
    
    [Parameter]
    public EventCallback OnRevertRequested { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");
        // The editing class is appended only while this row is the active editor; otherwise the
        // class string ends in a trailing space.
        builder.AddAttribute(1, "class", "ec-field ec-field--multi-value " + (Context.IsActiveEditor ? "ec-field-editing" : ""));

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "ec-field-label-row");
        builder.OpenComponent<OptionHelpLabel>(4);
        builder.AddComponentParameter(5, "AnchorId", OptionHelpAnchorId ?? "");
        builder.AddComponentParameter(6, "HelpKey", OptionHelpKey);
        builder.AddComponentParameter(7, "OptionLabel", Context.Descriptor.OptionName);
        builder.AddComponentParameter(8, "Title", LabelTooltip);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(labelBuilder =>
        {
            labelBuilder.OpenElement(10, "strong");
            labelBuilder.AddContent(11, Context.Descriptor.OptionName);
            labelBuilder.AddContent(12, ":");
            labelBuilder.CloseElement();
        }));
        builder.CloseComponent();

        // A row that is neither being edited nor flagged as editable gets no row-level badge, and
        // its values show only their per-item badges.
        if (Context.IsActiveEditor || Context.ShowEditableBadge)
        {
            builder.OpenComponent<OptionStateBadge>(13);
            // The row badge uses the bare base id, while the items use the base plus an index
            // suffix, so the row anchor never equals an item anchor.
            builder.AddComponentParameter(14, "AnchorId", ReadonlyBadgeAnchorIdBase ?? "");
            // The row's source is passed only while editing; in view mode the badge receives null.
            builder.AddComponentParameter(15, "Source", Context.IsActiveEditor ? Context.RowSource : null);
            builder.AddComponentParameter(16, "OptionName", Context.Descriptor.OptionName);
            // The badge receives the whole list of effective items, not one string.
            builder.AddComponentParameter(17, "Value", Context.EffectiveItems);
            builder.AddComponentParameter(18, "IsInteractive", Context.IsEditMode);
            builder.AddComponentParameter(19, "ShowEditableBadge", Context.ShowEditableBadge);
            builder.AddComponentParameter(20, "HasPendingChange", Context.HasPendingOrDraft);
            builder.AddComponentParameter(21, "EditableAsButton", true);
            builder.AddComponentParameter(22, "FieldKey", Context.FieldKey);
            builder.AddComponentParameter(23, "IsActiveEditor", Context.IsActiveEditor);
            builder.AddComponentParameter(24, "IsCapabilityDisabled", Context.Descriptor.IsCapabilityDisabled);
            builder.AddComponentParameter(25, "CapabilityDisabledReason", Context.Descriptor.CapabilityDisabledReason);
            builder.AddComponentParameter(26, "OnConfirmRequested", OnConfirmRequested);
            builder.AddComponentParameter(27, "OnCancelRequested", OnCancelRequested);
            builder.AddComponentParameter(28, "OnRevertRequested", OnRevertRequested);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // The editor and the read-only list are mutually exclusive. The editor starts from the
        // effective items and reports changes through ItemsChanged, so the row never holds an
        // edited copy.
        if (Context.IsActiveEditor)
        {
            builder.OpenComponent<EffectiveConfigMultiValueListEditor>(29);
            builder.AddComponentParameter(30, "SourceItems", Context.EffectiveItems);
            builder.AddComponentParameter(31, "OptionName", Context.Descriptor.OptionName);
            builder.AddComponentParameter(32, "ReadonlyBadgeAnchorIdBase", ReadonlyBadgeAnchorIdBase ?? "");
            builder.AddComponentParameter(33, "IsEditMode", Context.IsEditMode);
            // Adding new managed values is allowed exactly when edit mode is on.
            builder.AddComponentParameter(34, "AllowAddManagedValue", Context.IsEditMode);
            builder.AddComponentParameter(35, "FieldKey", Context.FieldKey);
            builder.AddComponentParameter(36, "Behavior", MultiDesc?.Behavior);
            builder.AddComponentParameter(37, "Validator", MultiDesc?.Validator);
            builder.AddComponentParameter(38, "OnValuesChanged", ItemsChanged);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "ec-field-value ec-field-value-multi");
            builder.OpenElement(41, "ol");
            builder.AddAttribute(42, "class", "ec-field-value-list");
            // An empty list renders a single "(none)" placeholder item, so the ordered list is
            // never left without children.
            if (Context.EffectiveItems.Count > 0)
            {
                // Select pairs each item with its zero-based position, which becomes the anchor
                // suffix.
                foreach (var (item, index) in Context.EffectiveItems.Select((item, index) => (item, index)))
                {
                    // For example, base "srv" gives "srv-0", "srv-1" and so on. A null base gives
                    // every item "", which makes the item's badge non-interactive.
                    var itemAnchorId = ReadonlyBadgeAnchorIdBase != null ? $"{ReadonlyBadgeAnchorIdBase}-{index}" : "";
                    builder.OpenElement(43, "li");
                    builder.OpenComponent<EffectiveConfigMultiValueItem>(44);
                    // Each item passes its own source, so values from different origins show their
                    // own read-only state. DisplayValue is not passed, so the item shows Value.
                    builder.AddComponentParameter(45, "Value", item.Value);
                    builder.AddComponentParameter(46, "Source", item.Source);
                    builder.AddComponentParameter(47, "OptionName", Context.Descriptor.OptionName);
                    builder.AddComponentParameter(48, "IsEditMode", Context.IsEditMode);
                    builder.AddComponentParameter(49, "ReadonlyBadgeAnchorId", itemAnchorId);
                    builder.AddComponentParameter(50, "FieldKey", Context.FieldKey);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.AddMarkupContent(51, "<li class=\"ec-multi-list-empty-hint\"><span class=\"text-muted\">(none)</span></li>");
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
