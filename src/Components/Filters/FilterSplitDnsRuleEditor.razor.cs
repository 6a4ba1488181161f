/*
 * Renders an editor card for one split-DNS rule that edits the Model parameter object in place. A
 * radio group writes Model.Mode, and each render branches on that mode to show the reverse-network
 * and upstream inputs, a single domain-path input, or the domain-path and upstream inputs. Text
 * inputs write back to Model on every keystroke through binders. Save and Cancel only raise
 * callbacks, so the parent decides what to do with the edited Model. The Cancel button is rendered
 * only while IsEditing is true.
 */
using DnsmasqWebUI.Models.Filters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.Filters;

/// <summary>
/// Add or edit a split-DNS rule (forward, reverse zone, local-only).
/// </summary>
public class FilterSplitDnsRuleEditor : ComponentBase
{
    /// <summary>
    /// Mutated directly by the radio group and text inputs, so the parent sees edits through the
    /// same reference it passed in. The new() default keeps rendering from dereferencing null when
    /// no model is supplied.
    /// </summary>
    [Parameter] public SplitDnsEditorModel Model { get; set; } = new();
    [Parameter] public bool IsEditing { get; set; }
    [Parameter] public string SubmitLabel { get; set; } = "Add rule";
    [Parameter] public EventCallback OnSave { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// No validation happens here; the OnSave handler must read and check Model itself.
    /// </summary>
    private async Task SaveClick()
    {
        await OnSave.InvokeAsync();
    }

    private async Task CancelClick()
    {
        await OnCancel.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "filter-rule-editor card card-body mb-3");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mb-2");
        builder.AddMarkupContent(4, "<span class=\"small text-muted d-block mb-1\">Rule type</span>");
        builder.OpenComponent<InputRadioGroup<SplitDnsRuleMode>>(5);
        builder.AddAttribute(6, "class", "d-flex flex-wrap gap-3");
        // Value, ValueChanged and ValueExpression together reproduce what @bind-Value would
        // generate; InputBase-derived components use ValueExpression to identify the bound field.
        builder.AddComponentParameter(7, "Value", Model.Mode);
        builder.AddComponentParameter(8, "ValueChanged",
            EventCallback.Factory.Create<SplitDnsRuleMode>(this, mode => { Model.Mode = mode; }));
        builder.AddComponentParameter(9, "ValueExpression",
            (System.Linq.Expressions.Expression<Func<SplitDnsRuleMode>>)(() => Model.Mode));
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(radios =>
        {
            // Each AddModeOption call reuses sequence numbers 0 to 5, so every call gets its own
            // region to keep those numbers unique at this level of the tree.
            radios.OpenRegion(11);
            AddModeOption(radios, SplitDnsRuleMode.Forward,
                "<span class=\"form-check-label\">Forward domain (<code>server=</code>)</span>");
            radios.CloseRegion();

            radios.OpenRegion(12);
            AddModeOption(radios, SplitDnsRuleMode.Reverse,
                "<span class=\"form-check-label\">Reverse zone (<code>rev-server=</code>)</span>");
            radios.CloseRegion();

            radios.OpenRegion(13);
            AddModeOption(radios, SplitDnsRuleMode.LocalOnly,
                "<span class=\"form-check-label\">Local only (<code>local=</code>)</span>");
            radios.CloseRegion();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // Switching mode hides fields without clearing them. For example, a DomainPath typed under
        // Forward stays in Model while Reverse is shown.
        if (Model.Mode == SplitDnsRuleMode.Reverse)
        {
            // AddTextInput reuses sequence numbers 0 to 6, so each call is wrapped in a region for
            // the same reason as the radio options.
            builder.OpenRegion(14);
            AddTextInput(builder, "Reverse network (CIDR)", "10.20.30.0/24",
                Model.ReverseNetwork, value => Model.ReverseNetwork = value);
            builder.CloseRegion();

            builder.OpenRegion(15);
            AddTextInput(builder, "Upstream resolver", "10.0.0.53",
                Model.UpstreamServer, value => Model.UpstreamServer = value);
            builder.CloseRegion();
        }
        else if (Model.Mode == SplitDnsRuleMode.LocalOnly)
        {
            builder.OpenRegion(16);
            // The label contains HTML tags; AddTextInput inserts it as raw markup rather than as
            // text.
            AddTextInput(builder,
                "Domain path (labels separated by <code>/</code>; use empty for <code>//</code> unqualified)",
                "lan", Model.DomainPath, value => Model.DomainPath = value);
            builder.CloseRegion();
        }
        else
        {
            // This branch covers Forward and any mode value not matched above.
            builder.OpenRegion(17);
            AddTextInput(builder, "Domain path", "corp.local",
                Model.DomainPath, value => Model.DomainPath = value);
            builder.CloseRegion();

            builder.OpenRegion(18);
            AddTextInput(builder, "Upstream server", "10.0.0.2 or 1.1.1.1#53",
                Model.UpstreamServer, value => Model.UpstreamServer = value);
            builder.CloseRegion();
        }

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "d-flex flex-wrap gap-2");

        builder.OpenElement(21, "button");
        // type=button keeps the click from submitting an enclosing form, so saving happens only
        // through OnSave.
        builder.AddAttribute(22, "type", "button");
        builder.AddAttribute(23, "class", "btn btn-sm btn-primary");
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveClick));
        builder.AddContent(25, SubmitLabel);
        builder.CloseElement();

        if (IsEditing)
        {
            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "class", "btn btn-sm btn-outline-secondary");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClick));
            builder.AddContent(30, "Cancel");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Only Value is set on InputRadio, because the checked state and change handling come from the
    /// enclosing InputRadioGroup. Wrapping the radio in a label lets a click on the text select it.
    /// </summary>
    private static void AddModeOption(RenderTreeBuilder builder, SplitDnsRuleMode mode, string labelMarkup)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "form-check");
        builder.OpenComponent<InputRadio<SplitDnsRuleMode>>(2);
        builder.AddAttribute(3, "class", "form-check-input");
        builder.AddComponentParameter(4, "Value", mode);
        builder.CloseComponent();
        builder.AddMarkupContent(5, labelMarkup);
        builder.CloseElement();
    }

    private void AddTextInput(RenderTreeBuilder builder, string labelMarkup, string placeholder,
        string value, Action<string> setValue)
    {
        // labelMarkup is concatenated into raw markup unescaped, which is why callers can pass
        // code tags.
        builder.AddMarkupContent(0, "<label class=\"form-label small\">" + labelMarkup + "</label>");
        builder.OpenElement(1, "input");
        builder.AddAttribute(2, "type", "text");
        builder.AddAttribute(3, "class", "form-control form-control-sm mb-2");
        builder.AddAttribute(4, "placeholder", placeholder);
        builder.AddAttribute(5, "value", BindConverter.FormatValue(value, culture: null));
        // The binder calls setValue on each input event, so Model changes as the user types rather
        // than on blur.
        builder.AddAttribute(6, "oninput",
            EventCallback.Factory.CreateBinder(this, setValue, value, culture: null));
        // Marks value as the attribute the oninput binder keeps in sync, so the renderer treats
        // browser-side edits of value as already applied when diffing.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
    }
}
