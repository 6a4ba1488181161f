/*
 * Renders a one-row form for a single MX entry and turns it into a DnsRecordRow, which it hands to
 * the parent through OnSave. The three text fields hold raw strings that the inputs update on
 * every keystroke. OnParametersSet refills them from Existing only when DnsRecordEditorSyncGuard
 * says so, so typed edits survive re-renders of the parent. SaveAsync checks the strings, builds
 * an MxPayload, and either creates a new row or copies Existing with the new payload. A failed
 * check leaves a message in _error, shown under the form.
 */
using DnsmasqWebUI.Models.DnsRecords;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using System.Threading.Tasks;

namespace DnsmasqWebUI.Components.DnsRecords.Editors;

public class MxRecordEditor : ComponentBase
{
    /// <summary>
    /// Inputs are kept as strings so partial or invalid text can stay in the form; conversion
    /// happens only in SaveAsync.
    /// </summary>
    private string _domain = "";
    private string _host = "";
    private string _pref = "";
    /// <summary>
    /// When not null, shown below the form; cleared on reseed and at the start of each save.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Passed by ref to the sync guard, which decides from it and Existing whether the fields are
    /// reseeded.
    /// </summary>
    private string? _boundRowKey;

    /// <summary>
    /// Null means a new record is being created; otherwise its payload seeds the inputs and its
    /// other fields are kept on save.
    /// </summary>
    [Parameter] public DnsRecordRow? Existing { get; set; }
    [Parameter] public EventCallback<DnsRecordEditorResult> OnSave { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Hand-built render tree: sequence numbers are fixed literals so the diff can match frames
    /// between renders, and they must stay unique and constant when the markup changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h4 class=\"h6 mb-2\">MX</h4>\n");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "row g-2 align-items-end");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "col-md-3");
        builder.AddMarkupContent(5, "<label class=\"form-label small mb-0\">Domain</label>\n        ");
        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "class", "form-control form-control-sm");
        builder.AddAttribute(8, "value", BindConverter.FormatValue(_domain));
        // The binder writes each input event straight into _domain, and SetUpdatesAttributeName
        // marks this handler as updating value so the DOM value stays in step.
        builder.AddAttribute(9, "oninput", EventCallback.Factory.CreateBinder(this, value => _domain = value, _domain));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n    ");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "col-md-3");
        builder.AddMarkupContent(13, "<label class=\"form-label small mb-0\">Mail host</label>\n        ");
        builder.OpenElement(14, "input");
        builder.AddAttribute(15, "class", "form-control form-control-sm");
        builder.AddAttribute(16, "placeholder", "optional");
        builder.AddAttribute(17, "value", BindConverter.FormatValue(_host));
        builder.AddAttribute(18, "oninput", EventCallback.Factory.CreateBinder(this, value => _host = value, _host));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n    ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "col-md-2");
        builder.AddMarkupContent(22, "<label class=\"form-label small mb-0\">Preference</label>\n        ");
        builder.OpenElement(23, "input");
        builder.AddAttribute(24, "class", "form-control form-control-sm");
        builder.AddAttribute(25, "type", "number");
        builder.AddAttribute(26, "min", "0");
        builder.AddAttribute(27, "max", "65535");
        builder.AddAttribute(28, "placeholder", "optional");
        // Number input bound as a string with invariant culture; min and max only guide the
        // browser, and the real range check is in SaveAsync.
        builder.AddAttribute(29, "value", BindConverter.FormatValue(_pref, CultureInfo.InvariantCulture));
        builder.AddAttribute(30, "oninput", EventCallback.Factory.CreateBinder(this, value => _pref = value, _pref, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n    ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "col-md-4 d-flex gap-1");
        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "type", "button");
        builder.AddAttribute(36, "class", "btn btn-sm btn-primary");
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddContent(38, "Save");
        builder.CloseElement();
        builder.AddMarkupContent(39, "\n        ");
        builder.OpenElement(40, "button");
        builder.AddAttribute(41, "type", "button");
        builder.AddAttribute(42, "class", "btn btn-sm btn-outline-secondary");
        // Cancel goes straight to the parent's callback; no field is reset here.
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddContent(44, "Cancel");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Rendered after the row div, and only once a save has failed.
        if (_error != null)
        {
            builder.OpenElement(45, "p");
            builder.AddAttribute(46, "class", "text-danger small mt-2 mb-0");
            builder.AddContent(47, _error);
            builder.CloseElement();
        }
    }

    protected override void OnParametersSet()
    {
        // When the guard declines a reseed, returning here keeps whatever the user has typed.
        if (!DnsRecordEditorSyncGuard.ShouldReseedFromExisting(ref _boundRowKey, Existing, identity: null))
        {
            return;
        }

        // A null Existing or a payload of another type clears all three fields.
        if (Existing?.Payload is MxPayload m)
        {
            _domain = m.Domain;
            _host = m.Hostname ?? "";
            // A null preference becomes an empty box, matching the optional placeholder.
            _pref = m.Preference?.ToString() ?? "";
        }
        else
        {
            _domain = "";
            _host = "";
            _pref = "";
        }

        _error = null;
    }

    /// <summary>
    /// An early return after setting _error skips OnSave; the event callback re-renders the
    /// component, so the message appears.
    /// </summary>
    private async Task SaveAsync()
    {
        _error = null;
        if (string.IsNullOrWhiteSpace(_domain))
        {
            _error = "Domain is required.";
            return;
        }

        int? pref = null;
        // Blank means no preference (null); "10" gives 10, while "70000" or "-1" fail the 0 to
        // 0xffff (65535) range and "abc" fails parsing.
        if (!string.IsNullOrWhiteSpace(_pref))
        {
            if (!int.TryParse(_pref, out var p) || p < 0 || p > 0xffff)
            {
                _error = "Preference must be 0–65535.";
                return;
            }

            pref = p;
        }

        // A whitespace-only host becomes null; domain and host are trimmed before going into the
        // payload.
        string? host = string.IsNullOrWhiteSpace(_host) ? null : _host.Trim();
        var payload = new MxPayload(_domain.Trim(), host, pref);
        // A new row is built from constants plus the payload; an existing row is copied with
        // `with`, replacing only Payload so its other values carry over.
        var isNew = Existing is null;
        var record = isNew
            ? new DnsRecordRow(
                "mx-host:new",
                "mx-host:new",
                "mx-host",
                DnsRecordFamily.Mx,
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

        // isNew lets the parent tell a created row from an edited one.
        await OnSave.InvokeAsync(new DnsRecordEditorResult(record, isNew));
    }
}
