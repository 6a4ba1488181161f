/*
 * Renders a one-row form for a single PTR entry: a required reverse name and an optional target.
 * It returns the result to the parent as a DnsRecordRow through OnSave. Text typed into the inputs
 * lives in string fields. OnParametersSet reloads those fields from Existing only when
 * DnsRecordEditorSyncGuard allows it. SaveAsync checks the name, builds a PtrPayload and either
 * makes a new row or copies Existing with that payload.
 */
using DnsmasqWebUI.Models.DnsRecords;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace DnsmasqWebUI.Components.DnsRecords.Editors;

public class PtrRecordEditor : ComponentBase
{
    private string _name = "";
    private string _target = "";
    /// <summary>
    /// Message shown under the form when not null; cleared on reseed and when a save starts.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Handed by ref to the sync guard, which uses it with Existing to decide whether to reseed.
    /// </summary>
    private string? _boundRowKey;

    /// <summary>
    /// Null while adding; otherwise the row whose PtrPayload fills the inputs and whose other
    /// fields survive a save.
    /// </summary>
    [Parameter] public DnsRecordRow? Existing { get; set; }
    [Parameter] public EventCallback<DnsRecordEditorResult> OnSave { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Sequence numbers are constant literals so the renderer can diff frames; any markup change
    /// must keep them unique.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h4 class=\"h6 mb-2\">PTR</h4>\n");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "row g-2 align-items-end");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "col-md-4");
        builder.AddMarkupContent(5, "<label class=\"form-label small mb-0\">Reverse name</label>\n        ");
        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "class", "form-control form-control-sm");
        builder.AddAttribute(8, "value", BindConverter.FormatValue(_name));
        // Each input event writes the box's text into _name, and SetUpdatesAttributeName keeps the
        // DOM value in step with that handler.
        builder.AddAttribute(9, "oninput", EventCallback.Factory.CreateBinder(this, value => _name = value, _name));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n    ");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "col-md-4");
        builder.AddMarkupContent(13, "<label class=\"form-label small mb-0\">Target</label>\n        ");
        builder.OpenElement(14, "input");
        builder.AddAttribute(15, "class", "form-control form-control-sm");
        builder.AddAttribute(16, "placeholder", "optional");
        builder.AddAttribute(17, "value", BindConverter.FormatValue(_target));
        builder.AddAttribute(18, "oninput", EventCallback.Factory.CreateBinder(this, value => _target = value, _target));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n    ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "col-md-4 d-flex gap-1");
        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "type", "button");
        builder.AddAttribute(24, "class", "btn btn-sm btn-primary");
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddContent(26, "Save");
        builder.CloseElement();
        builder.AddMarkupContent(27, "\n        ");
        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "type", "button");
        builder.AddAttribute(30, "class", "btn btn-sm btn-outline-secondary");
        // Cancel is forwarded unchanged to the parent; the fields keep their text.
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddContent(32, "Cancel");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Only a failed save sets _error, so this paragraph appears after the row just then.
        if (_error != null)
        {
            builder.OpenElement(33, "p");
            builder.AddAttribute(34, "class", "text-danger small mt-2 mb-0");
            builder.AddContent(35, _error);
            builder.CloseElement();
        }
    }

    protected override void OnParametersSet()
    {
        // A false answer leaves the typed text in place.
        if (!DnsRecordEditorSyncGuard.ShouldReseedFromExisting(ref _boundRowKey, Existing, identity: null))
        {
            return;
        }

        // With no Existing, or a payload that is not a PtrPayload, both inputs are emptied.
        if (Existing?.Payload is PtrPayload p)
        {
            _name = p.Name;
            // A null target shows as an empty box, matching its optional placeholder.
            _target = p.Target ?? "";
        }
        else
        {
            _name = "";
            _target = "";
        }

        _error = null;
    }

    /// <summary>
    /// On a blank name it sets _error and returns without calling OnSave; the event re-renders the
    /// component so the message shows.
    /// </summary>
    private async Task SaveAsync()
    {
        _error = null;
        if (string.IsNullOrWhiteSpace(_name))
        {
            _error = "Reverse name is required.";
            return;
        }

        // Both values are trimmed, and a whitespace-only target is stored as null.
        var payload = new PtrPayload(_name.Trim(), string.IsNullOrWhiteSpace(_target) ? null : _target.Trim());
        // A new row is built from constants plus the payload; an edit copies Existing with `with`,
        // changing only Payload.
        var isNew = Existing is null;
        var record = isNew
            ? new DnsRecordRow(
                "ptr-record:new",
                "ptr-record:new",
                "ptr-record",
                DnsRecordFamily.Ptr,
                -1,
                "",
                null,
                null,
                null,
                false,
                true,
                payload,
                System.Array.Empty<DnsRecordIssue>(),
                "")
            : Existing! with { Payload = payload };

        // isNew tells the parent whether the row was created or edited.
        await OnSave.InvokeAsync(new DnsRecordEditorResult(record, isNew));
    }
}
