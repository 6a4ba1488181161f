/*
 * Renders a form for one TXT record with a name and an optional text value, and turns them into a
 * TxtPayload on save. OnParametersSet copies the Existing row's payload into the two bound fields,
 * or blanks them, only when the sync guard calls for a reseed. SaveAsync requires a name, trims
 * both values, stores blank text as null and hands a copied or new txt-record row to OnSave, while
 * Cancel invokes OnCancel directly.
 */
using DnsmasqWebUI.Models.DnsRecords;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.DnsRecords.Editors;

/// <summary>
/// Editor for an <see cref="DnsRecordFamily.Txt"/> row.
/// Version 1 supports a single optional text value; text containing commas needs quotes in raw config.
/// </summary>
public class TxtRecordEditor : ComponentBase
{
    [Parameter]
    public DnsRecordRow? Existing { get; set; }

    [Parameter]
    public EventCallback<DnsRecordEditorResult> OnSave { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    private string _name = "";
    private string _text = "";
    private string? _error;
    /// <summary>
    /// Passed by reference to the sync guard, which decides from it and Existing whether the fields
    /// should be reloaded.
    /// </summary>
    private string? _boundRowKey;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h4 class=\"h6 mb-2\">TXT</h4>\n");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "row g-2 align-items-end");
        // Both fields wrap their markup in a region keyed by this outer number, so their inner
        // sequence numbers 0 to 6 can repeat without clashing.
        AddField(builder, 3, "col-md-3", "Name", _name, v => _name = v);
        builder.AddMarkupContent(4, "\n    ");
        AddField(builder, 5, "col-md-5", "Text (optional; use quotes in raw config for commas)", _text, v => _text = v);
        builder.AddMarkupContent(6, "\n    ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "col-md-4 d-flex gap-1");
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "type", "button");
        builder.AddAttribute(11, "class", "btn btn-sm btn-primary");
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddContent(13, "Save");
        builder.CloseElement();
        builder.AddMarkupContent(14, "\n        ");
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "type", "button");
        builder.AddAttribute(17, "class", "btn btn-sm btn-outline-secondary");
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddContent(19, "Cancel");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Set by SaveAsync when the name is missing; the rerender after the click shows it.
        if (_error is not null)
        {
            builder.OpenElement(20, "p");
            builder.AddAttribute(21, "class", "text-danger small mt-2 mb-0");
            builder.AddContent(22, _error);
            builder.CloseElement();
        }
    }

    private void AddField(RenderTreeBuilder builder, int sequence, string columnClass, string label, string value, Action<string> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", columnClass);
        builder.AddMarkupContent(2, $"<label class=\"form-label small mb-0\">{label}</label>\n        ");
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "class", "form-control form-control-sm");
        // Plain text binding with a null culture: oninput writes every keystroke back through
        // setValue, and SetUpdatesAttributeName marks this handler as the one that changes value.
        builder.AddAttribute(5, "value", BindConverter.FormatValue(value, culture: null));
        builder.AddAttribute(6, "oninput", EventCallback.Factory.CreateBinder(this, setValue, value, culture: null));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override void OnParametersSet()
    {
        if (!DnsRecordEditorSyncGuard.ShouldReseedFromExisting(ref _boundRowKey, Existing, null))
        {
            return;
        }

        // A payload that is not a TxtPayload, or no Existing row at all, clears both fields.
        if (Existing?.Payload is TxtPayload t)
        {
            _name = t.Name;
            _text = t.Text ?? "";
        }
        else
        {
            _name = "";
            _text = "";
        }

        _error = null;
    }

    private async Task SaveAsync()
    {
        _error = null;
        if (string.IsNullOrWhiteSpace(_name))
        {
            _error = "Name is required.";
            return;
        }

        var payload = new TxtPayload(
            _name.Trim(),
            string.IsNullOrWhiteSpace(_text) ? null : _text.Trim());

        var isNew = Existing is null;
        // An Existing row keeps all its other fields and only swaps its payload; otherwise a new
        // txt-record row of family Txt keyed txt-record:new is built, and isNew is true exactly in
        // that case.
        var row = Existing is { } e ? e with { Payload = payload } : new DnsRecordRow(
            "txt-record:new", "txt-record:new", "txt-record", DnsRecordFamily.Txt, -1, "", null, null, null, false, true, payload, System.Array.Empty<DnsRecordIssue>(), "");

        await OnSave.InvokeAsync(new DnsRecordEditorResult(row, isNew));
    }
}
