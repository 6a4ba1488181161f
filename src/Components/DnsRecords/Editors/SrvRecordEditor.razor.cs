/*
 * Renders a form for one SRV record and turns the entered text into an SrvPayload on save.
 * OnParametersSet fills the five text fields from the Existing row's payload, or blanks them, only
 * when the sync guard calls for a reseed, so ordinary parent renders leave typed input alone. Each
 * input is two-way bound through AddField. SaveAsync validates the strings, builds the payload,
 * wraps it in a copy of Existing or a new srv-host row, and passes it to OnSave, while Cancel goes
 * straight to OnCancel.
 */
using System.Globalization;
using DnsmasqWebUI.Models.DnsRecords;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.DnsRecords.Editors;

/// <summary>
/// Editor for an <see cref="DnsRecordFamily.Srv"/> row (<c>srv-host</c>). Version 1 supports a simple
/// target hostname, port, priority, and weight.
/// </summary>
public class SrvRecordEditor : ComponentBase
{
    [Parameter]
    public DnsRecordRow? Existing { get; set; }

    [Parameter]
    public EventCallback<DnsRecordEditorResult> OnSave { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Raw input text is kept as strings so partial or invalid numbers can be typed; they are only
    /// checked in SaveAsync.
    /// </summary>
    private string _svc = "";
    private string _target = "";
    private string _port = "";
    private string _pri = "";
    private string _wt = "";
    /// <summary>
    /// Validation message shown under the form; null hides the paragraph.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Passed by reference to the sync guard on each parameter set, so the guard can both read and
    /// replace it when deciding whether to reseed.
    /// </summary>
    private string? _boundRowKey;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h4 class=\"h6 mb-2\">SRV (srv-host)</h4>\n");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "row g-2 align-items-end");
        // Each field takes one outer sequence number and wraps its own elements in a region, so
        // the inner numbers 0 to 10 reused by every field do not clash with the outer ones.
        AddField(builder, 3, "col-md-3", "Service (_service._proto[.name])", _svc, v => _svc = v, null, false);
        builder.AddMarkupContent(4, "\n    ");
        AddField(builder, 5, "col-md-2", "Target", _target, v => _target = v, "optional", false);
        builder.AddMarkupContent(6, "\n    ");
        AddField(builder, 7, "col-md-1", "Port", _port, v => _port = v, null, true);
        builder.AddMarkupContent(8, "\n    ");
        AddField(builder, 9, "col-md-1", "Pri", _pri, v => _pri = v, null, true);
        builder.AddMarkupContent(10, "\n    ");
        AddField(builder, 11, "col-md-1", "Wt", _wt, v => _wt = v, null, true);
        builder.AddMarkupContent(12, "\n    ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "col-md-4 d-flex gap-1");
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "type", "button");
        builder.AddAttribute(17, "class", "btn btn-sm btn-primary");
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddContent(19, "Save");
        builder.CloseElement();
        builder.AddMarkupContent(20, "\n        ");
        builder.OpenElement(21, "button");
        builder.AddAttribute(22, "type", "button");
        builder.AddAttribute(23, "class", "btn btn-sm btn-outline-secondary");
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddContent(25, "Cancel");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // SaveAsync sets _error and returns early on invalid input; the rerender after the click
        // shows it here.
        if (_error is not null)
        {
            builder.OpenElement(26, "p");
            builder.AddAttribute(27, "class", "text-danger small mt-2 mb-0");
            builder.AddContent(28, _error);
            builder.CloseElement();
        }
    }

    private void AddField(
        RenderTreeBuilder builder,
        int sequence,
        string columnClass,
        string label,
        string value,
        Action<string> setValue,
        string? placeholder,
        bool numeric)
    {
        // Numeric fields format and parse with the invariant culture, so their value reads the
        // same whatever the current culture is; text fields pass null.
        CultureInfo? culture = numeric ? CultureInfo.InvariantCulture : null;

        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", columnClass);
        builder.AddMarkupContent(2, $"<label class=\"form-label small mb-0\">{label}</label>\n        ");
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "class", "form-control form-control-sm");
        if (placeholder is not null)
        {
            builder.AddAttribute(5, "placeholder", placeholder);
        }

        if (numeric)
        {
            builder.AddAttribute(6, "type", "number");
            builder.AddAttribute(7, "min", "0");
            builder.AddAttribute(8, "max", "65535");
        }

        builder.AddAttribute(9, "value", BindConverter.FormatValue(value, culture));
        // Binding on oninput writes every keystroke back through setValue, and
        // SetUpdatesAttributeName tells the renderer that this handler changes the value
        // attribute.
        builder.AddAttribute(10, "oninput", EventCallback.Factory.CreateBinder(this, setValue, value, culture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override void OnParametersSet()
    {
        // When no reseed is due, the current text fields and any error message stay as they are.
        if (!DnsRecordEditorSyncGuard.ShouldReseedFromExisting(ref _boundRowKey, Existing, null))
        {
            return;
        }

        if (Existing?.Payload is SrvPayload s)
        {
            _svc = s.ServiceName;
            _target = s.Target ?? "";
            _port = s.Port?.ToString() ?? "";
            _pri = s.Priority?.ToString() ?? "";
            _wt = s.Weight?.ToString() ?? "";
        }
        else
        {
            _svc = "";
            _target = "";
            _port = "";
            _pri = "";
            _wt = "";
        }

        _error = null;
    }

    private async Task SaveAsync()
    {
        _error = null;
        if (string.IsNullOrWhiteSpace(_svc))
        {
            _error = "Service name is required.";
            return;
        }

        int? port = null,
            pri = null,
            wt = null;
        // The three numbers are all or nothing: if every one is blank they stay null, otherwise
        // blanks count as 0 and each must parse into 0 to 65535. For example, port 5060 with empty
        // priority and weight saves 5060, 0, 0, while a port of 70000 stops at the port message.
        if (!string.IsNullOrWhiteSpace(_port) || !string.IsNullOrWhiteSpace(_pri) || !string.IsNullOrWhiteSpace(_wt))
        {
            if (!int.TryParse(string.IsNullOrWhiteSpace(_port) ? "0" : _port, out var p) || p is < 0 or > 65535)
            {
                _error = "Port must be 0–65535.";
                return;
            }

            if (!int.TryParse(string.IsNullOrWhiteSpace(_pri) ? "0" : _pri, out var pr) || pr is < 0 or > 65535)
            {
                _error = "Priority must be 0–65535.";
                return;
            }

            if (!int.TryParse(string.IsNullOrWhiteSpace(_wt) ? "0" : _wt, out var w) || w is < 0 or > 65535)
            {
                _error = "Weight must be 0–65535.";
                return;
            }

            port = p;
            pri = pr;
            wt = w;
        }

        var payload = new SrvPayload(
            _svc.Trim(),
            string.IsNullOrWhiteSpace(_target) ? null : _target.Trim(),
            port,
            pri,
            wt);

        var isNew = Existing is null;
        // An existing row is copied with only its payload replaced; with no Existing row a new row
        // keyed srv-host:new of family Srv is built, and isNew tells the OnSave handler which case
        // applied.
        var row = Existing is { } e ? e with { Payload = payload } : new DnsRecordRow(
            "srv-host:new", "srv-host:new", "srv-host", DnsRecordFamily.Srv, -1, "", null, null, null, false, true, payload, System.Array.Empty<DnsRecordIssue>(), "");

        await OnSave.InvokeAsync(new DnsRecordEditorResult(row, isNew));
    }
}
