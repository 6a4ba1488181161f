/*
 * Renders a one-row form for a CNAME record with comma-separated aliases, a target and an optional
 * TTL. Each value is kept as raw text in a private field and bound through an oninput handler.
 * OnParametersSet fills these fields from Existing's CnamePayload only when the sync guard allows
 * it. SaveAsync checks the text, builds a CnamePayload, puts it in either a copy of Existing or a
 * new row, and passes the row to OnSave with a flag saying which case it was. Cancel only forwards
 * the click to OnCancel.
 */
using System.Globalization;
using DnsmasqWebUI.Models.DnsRecords;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.DnsRecords.Editors;

public class CnameRecordEditor : ComponentBase
{
	[Parameter]
	public DnsRecordRow? Existing { get; set; }

	[Parameter]
	public EventCallback<DnsRecordEditorResult> OnSave { get; set; }

	[Parameter]
	public EventCallback OnCancel { get; set; }

	/// <summary>
	/// These fields hold the raw input text. Parsing and checks wait until SaveAsync, so half-typed
	/// values never raise errors while the user is editing.
	/// </summary>
	private string _aliases = "";
	private string _target = "";
	private string _ttl = "";
	/// <summary>
	/// Message shown below the form; null hides the paragraph entirely.
	/// </summary>
	private string? _error;
	/// <summary>
	/// Passed by reference to the sync guard, which can note in it which row the fields were last
	/// filled from.
	/// </summary>
	private string? _boundRowKey;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.AddMarkupContent(0, "<h4 class=\"h6 mb-2\">CNAME</h4>\n");
		builder.OpenElement(1, "div");
		builder.AddAttribute(2, "class", "row g-2 align-items-end");

		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "col-md-4");
		builder.AddMarkupContent(5, "<label class=\"form-label small mb-0\">Aliases (comma-separated)</label>\n        ");
		builder.OpenElement(6, "input");
		builder.AddAttribute(7, "class", "form-control form-control-sm");
		builder.AddAttribute(8, "value", BindConverter.FormatValue(_aliases));
		builder.AddAttribute(9, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _aliases = value, _aliases));
		// Marks value as the attribute the oninput handler updates, so the diff treats the
		// browser's typed text as current and does not overwrite it.
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(10, "\n    ");

		builder.OpenElement(11, "div");
		builder.AddAttribute(12, "class", "col-md-4");
		builder.AddMarkupContent(13, "<label class=\"form-label small mb-0\">Target</label>\n        ");
		builder.OpenElement(14, "input");
		builder.AddAttribute(15, "class", "form-control form-control-sm");
		builder.AddAttribute(16, "value", BindConverter.FormatValue(_target));
		builder.AddAttribute(17, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _target = value, _target));
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(18, "\n    ");

		builder.OpenElement(19, "div");
		builder.AddAttribute(20, "class", "col-md-2");
		builder.AddMarkupContent(21, "<label class=\"form-label small mb-0\">TTL (optional)</label>\n        ");
		builder.OpenElement(22, "input");
		builder.AddAttribute(23, "class", "form-control form-control-sm");
		builder.AddAttribute(24, "type", "number");
		builder.AddAttribute(25, "min", "1");
		builder.AddAttribute(26, "value", BindConverter.FormatValue(_ttl, CultureInfo.InvariantCulture));
		builder.AddAttribute(27, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _ttl = value, _ttl, CultureInfo.InvariantCulture));
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(28, "\n    ");

		builder.OpenElement(29, "div");
		builder.AddAttribute(30, "class", "col-md-2 d-flex gap-1");
		builder.OpenElement(31, "button");
		builder.AddAttribute(32, "type", "button");
		builder.AddAttribute(33, "class", "btn btn-sm btn-primary");
		builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
		builder.AddContent(35, "Save");
		builder.CloseElement();
		builder.AddMarkupContent(36, "\n        ");
		builder.OpenElement(37, "button");
		builder.AddAttribute(38, "type", "button");
		builder.AddAttribute(39, "class", "btn btn-sm btn-outline-secondary");
		builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
		builder.AddContent(41, "Cancel");
		builder.CloseElement();
		builder.CloseElement();

		builder.CloseElement();

		// The error paragraph uses sequence numbers after all of the form's, so showing or hiding
		// it does not disturb the diff of the inputs above.
		if (_error != null)
		{
			builder.OpenElement(42, "p");
			builder.AddAttribute(43, "class", "text-danger small mt-2 mb-0");
			builder.AddContent(44, _error);
			builder.CloseElement();
		}
	}

	protected override void OnParametersSet()
	{
		// When the guard returns false the method stops here, and the fields keep whatever the
		// user has typed.
		if (!DnsRecordEditorSyncGuard.ShouldReseedFromExisting(ref _boundRowKey, Existing))
			return;

		// A null Existing, or one whose payload is not a CnamePayload, resets every field to
		// empty.
		if (Existing?.Payload is CnamePayload p)
		{
			_aliases = string.Join(", ", p.Aliases);
			_target = p.Target;
			_ttl = p.Ttl?.ToString() ?? "";
		}
		else
		{
			_aliases = "";
			_target = "";
			_ttl = "";
		}

		_error = null;
	}

	private async Task SaveAsync()
	{
		_error = null;
		// Example: " a.example, ,b.example " becomes [a.example, b.example], because empty pieces
		// and surrounding spaces are dropped. A whitespace-only target fails the check below.
		var aliases = _aliases.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
		if (aliases.Count == 0 || string.IsNullOrWhiteSpace(_target))
		{
			_error = "At least one alias and a target are required.";
			return;
		}

		int? ttl = null;
		// A blank TTL stays null. Values such as "0", "-5" or "abc" set the error and return
		// without calling OnSave. The message appears when the click's callback re-renders the
		// component.
		if (!string.IsNullOrWhiteSpace(_ttl))
		{
			if (!int.TryParse(_ttl, out var t) || t <= 0)
			{
				_error = "TTL must be a positive integer.";
				return;
			}

			ttl = t;
		}

		var payload = new CnamePayload(aliases, _target.Trim(), ttl);
		var isNew = Existing is null;
		// When editing, Existing is copied with only Payload replaced. Otherwise a new row with
		// fixed "cname:new" keys and an empty issue list is built, and isNew tells OnSave's
		// handler which case applies.
		var row = Existing is { } ex
			? ex with { Payload = payload }
			: new DnsRecordRow("cname:new", "cname:new", "cname", DnsRecordFamily.Cname, -1, "", null, null, null, false, true, payload, Array.Empty<DnsRecordIssue>(), "");

		await OnSave.InvokeAsync(new DnsRecordEditorResult(row, isNew));
	}
}
