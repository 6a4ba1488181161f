/*
 * Renders a one-row form for a host-record entry with owner names, optional IPv4 and IPv6
 * addresses and an optional TTL, all held as raw text in bound fields. Each render pass reads
 * these fields, and each keystroke writes back to one of them through its oninput binder.
 * OnParametersSet reloads the fields from Existing's HostRecordPayload only when the sync guard
 * reports it should, which protects unsaved typing across parent re-renders. SaveAsync requires at
 * least one owner, checks the TTL, turns blank addresses into null and hands OnSave either an
 * updated copy of Existing or a new row.
 */
using System.Globalization;
using DnsmasqWebUI.Models.DnsRecords;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.DnsRecords.Editors;

public class HostRecordEditor : ComponentBase
{
	[Parameter]
	public DnsRecordRow? Existing { get; set; }

	[Parameter]
	public EventCallback<DnsRecordEditorResult> OnSave { get; set; }

	[Parameter]
	public EventCallback OnCancel { get; set; }

	/// <summary>
	/// Raw text for each input. No parsing happens until SaveAsync runs.
	/// </summary>
	private string _owners = "";
	private string _v4 = "";
	private string _v6 = "";
	private string _ttl = "";
	/// <summary>
	/// Validation message rendered after the form; null means nothing is shown.
	/// </summary>
	private string? _error;
	/// <summary>
	/// Given to the sync guard by reference so it can track which row the fields currently reflect.
	/// </summary>
	private string? _boundRowKey;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.AddMarkupContent(0, "<h4 class=\"h6 mb-2\">host-record (A / AAAA)</h4>\n");
		builder.OpenElement(1, "div");
		builder.AddAttribute(2, "class", "row g-2 align-items-end");

		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "col-md-3");
		builder.AddMarkupContent(5, "<label class=\"form-label small mb-0\">Owner names (comma-separated)</label>\n        ");
		builder.OpenElement(6, "input");
		builder.AddAttribute(7, "class", "form-control form-control-sm");
		builder.AddAttribute(8, "value", BindConverter.FormatValue(_owners));
		builder.AddAttribute(9, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _owners = value, _owners));
		// Tells the renderer that oninput updates value, so text the user has typed is kept as the
		// current value during diffing.
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(10, "\n    ");

		builder.OpenElement(11, "div");
		builder.AddAttribute(12, "class", "col-md-2");
		builder.AddMarkupContent(13, "<label class=\"form-label small mb-0\">IPv4</label>\n        ");
		builder.OpenElement(14, "input");
		builder.AddAttribute(15, "class", "form-control form-control-sm");
		builder.AddAttribute(16, "placeholder", "optional");
		builder.AddAttribute(17, "value", BindConverter.FormatValue(_v4));
		builder.AddAttribute(18, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _v4 = value, _v4));
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(19, "\n    ");

		builder.OpenElement(20, "div");
		builder.AddAttribute(21, "class", "col-md-2");
		builder.AddMarkupContent(22, "<label class=\"form-label small mb-0\">IPv6</label>\n        ");
		builder.OpenElement(23, "input");
		builder.AddAttribute(24, "class", "form-control form-control-sm");
		builder.AddAttribute(25, "placeholder", "optional");
		builder.AddAttribute(26, "value", BindConverter.FormatValue(_v6));
		builder.AddAttribute(27, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _v6 = value, _v6));
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(28, "\n    ");

		builder.OpenElement(29, "div");
		builder.AddAttribute(30, "class", "col-md-2");
		builder.AddMarkupContent(31, "<label class=\"form-label small mb-0\">TTL</label>\n        ");
		builder.OpenElement(32, "input");
		builder.AddAttribute(33, "class", "form-control form-control-sm");
		builder.AddAttribute(34, "type", "number");
		builder.AddAttribute(35, "min", "1");
		// The type and min attributes only guide the browser. SaveAsync still checks the TTL text
		// itself, because the bound field is a plain string.
		builder.AddAttribute(36, "placeholder", "optional");
		builder.AddAttribute(37, "value", BindConverter.FormatValue(_ttl, CultureInfo.InvariantCulture));
		builder.AddAttribute(38, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _ttl = value, _ttl, CultureInfo.InvariantCulture));
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(39, "\n    ");

		builder.OpenElement(40, "div");
		builder.AddAttribute(41, "class", "col-md-3 d-flex gap-1");
		builder.OpenElement(42, "button");
		builder.AddAttribute(43, "type", "button");
		builder.AddAttribute(44, "class", "btn btn-sm btn-primary");
		builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
		builder.AddContent(46, "Save");
		builder.CloseElement();
		builder.AddMarkupContent(47, "\n        ");
		builder.OpenElement(48, "button");
		builder.AddAttribute(49, "type", "button");
		builder.AddAttribute(50, "class", "btn btn-sm btn-outline-secondary");
		builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
		builder.AddContent(52, "Cancel");
		builder.CloseElement();
		builder.CloseElement();

		builder.CloseElement();

		// Sequence numbers continue after the form's, so adding or removing this paragraph leaves
		// the input elements' diff intact.
		if (_error != null)
		{
			builder.OpenElement(53, "p");
			builder.AddAttribute(54, "class", "text-danger small mt-2 mb-0");
			builder.AddContent(55, _error);
			builder.CloseElement();
		}
	}

	protected override void OnParametersSet()
	{
		// A false result leaves every field unchanged, so edits in progress survive parameter
		// updates.
		if (!DnsRecordEditorSyncGuard.ShouldReseedFromExisting(ref _boundRowKey, Existing))
			return;

		// Null IPv4 or IPv6 values show as empty boxes. A null Existing, or a different payload
		// type, clears the form.
		if (Existing?.Payload is HostRecordPayload p)
		{
			_owners = string.Join(", ", p.Owners);
			_v4 = p.IPv4 ?? "";
			_v6 = p.IPv6 ?? "";
			_ttl = p.Ttl?.ToString() ?? "";
		}
		else
		{
			_owners = "";
			_v4 = "";
			_v6 = "";
			_ttl = "";
		}

		_error = null;
	}

	private async Task SaveAsync()
	{
		_error = null;
		// Example: "host1, host1.lan ," becomes [host1, host1.lan]. Trimming and dropping empty
		// pieces mean that input made only of commas or spaces yields no owners.
		var owners = _owners.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
		if (owners.Count == 0)
		{
			_error = "At least one owner name is required.";
			return;
		}

		int? ttl = null;
		// An empty TTL means null. A non-integer or a value of zero or less sets the error and
		// returns before OnSave is called, and the re-render triggered by the click then shows the
		// message.
		if (!string.IsNullOrWhiteSpace(_ttl))
		{
			if (!int.TryParse(_ttl, out var t) || t <= 0)
			{
				_error = "TTL must be a positive integer.";
				return;
			}

			ttl = t;
		}

		// Blank address boxes become null rather than an empty string, and filled ones are
		// trimmed. This method does not require either address to be present.
		var ip4 = string.IsNullOrWhiteSpace(_v4) ? null : _v4.Trim();
		var ip6 = string.IsNullOrWhiteSpace(_v6) ? null : _v6.Trim();
		var payload = new HostRecordPayload(owners, ip4, ip6, ttl);
		var isNew = Existing is null;
		// An existing row is copied with only its Payload swapped. Without one, a row with fixed
		// "host-record:new" keys and an empty issue list is created, and isNew tells OnSave's
		// handler which path was taken.
		var row = Existing is { } ex
			? ex with { Payload = payload }
			: new DnsRecordRow("host-record:new", "host-record:new", "host-record", DnsRecordFamily.HostRecord, -1, "", null, null, null, false, true, payload, Array.Empty<DnsRecordIssue>(), "");

		await OnSave.InvokeAsync(new DnsRecordEditorResult(row, isNew));
	}
}
