/*
 * Shows an edit form for one of ten advanced record options and returns the edited record as a
 * typed payload. OptionName picks which group of text inputs is rendered and which payload type is
 * built on save. OnParametersSet fills that group from Existing's payload when the sync guard asks
 * for a reseed, or blanks all fields when there is no Existing row. Each keystroke writes straight
 * into the private string fields. SaveAsync trims those fields into a payload, turns blank
 * optional fields into null and comma lists into arrays, and passes a row plus an add flag to
 * OnSave.
 */
using DnsmasqWebUI.Models.DnsRecords;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.DnsRecords.Editors;

public class AdvancedDnsRecordEditor : ComponentBase
{
    /// <summary>
    /// Must be one of the ten option strings matched below. Any other value renders only the title
    /// and buttons, and Save then shows "Invalid input." because SaveAsync throws for it.
    /// </summary>
    [Parameter, EditorRequired]
    public string OptionName { get; set; } = "";

    /// <summary>
    /// Null means a new record is being added. When set, its Payload seeds the fields, and
    /// SaveAsync returns a copy of this row with only the payload replaced.
    /// </summary>
    [Parameter]
    public DnsRecordRow? Existing { get; set; }

    /// <summary>
    /// Gets the built row and whether it is an add. Nothing is raised when payload construction
    /// fails.
    /// </summary>
    [Parameter]
    public EventCallback<DnsRecordEditorResult> OnSave { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Null hides the error paragraph. It is cleared at the start of each save and on each reseed,
    /// and is not cleared on ordinary keystrokes.
    /// </summary>
    private string _error;
    private string _title = "Advanced record";

    // NAPTR
    private string _nName = "";
    /// <summary>
    /// All form fields are kept as raw strings, including numeric ones such as order and
    /// preference, so text is passed on as typed apart from trimming.
    /// </summary>
    private string _nOrder = "";
    private string _nPref = "";
    private string _nFlags = "";
    private string _nService = "";
    private string _nRegexp = "";
    private string _nRepl = "";

    // CAA
    private string _cName = "";
    private string _cFlags = "";
    private string _cTag = "";
    private string _cValue = "";

    // dns-rr
    private string _dName = "";
    private string _dNum = "";
    private string _dHex = "";

    // dynamic-host
    private string _yName = "";
    private string _yV4 = "";
    private string _yV6 = "";
    private string _yIface = "";

    // interface-name
    private string _iName = "";
    private string _iIface = "";

    // synth-domain
    private string _sDomain = "";
    private string _sRange = "";
    private string _sPrefix = "";

    // auth-zone
    private string _zDomain = "";
    private string _zRest = "";

    // auth-soa
    private string _aSerial = "";
    private string _aHm = "";
    private string _aRef = "";
    private string _aRetry = "";
    private string _aEx = "";

    private string _secDom = "";
    private string _peerIp = "";
    /// <summary>
    /// Passed by reference to the sync guard, which may update it. It is the only state this class
    /// keeps between parameter sets to decide whether to overwrite the user's edits.
    /// </summary>
    private string _boundRowKey;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "h4");
        builder.AddAttribute(1, "class", "h6 mb-2");
        builder.AddContent(2, _title);
        builder.CloseElement();

        // Only one branch renders per OptionName. Each branch uses its own block of sequence
        // numbers (10s, 20s, … 100s), so switching option never reuses a sequence for a different
        // element.
        if (OptionName == "naptr-record")
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "row g-2");
            // Each AddField call takes one sequence number for a whole region, so the elements
            // inside can restart their own numbering at 0.
            AddField(builder, 12, "col-md-3", "Name", _nName, v => _nName = v);
            AddField(builder, 13, "col-md-1", "Order", _nOrder, v => _nOrder = v);
            AddField(builder, 14, "col-md-1", "Pref", _nPref, v => _nPref = v);
            AddField(builder, 15, "col-md-2", "Flags", _nFlags, v => _nFlags = v);
            AddField(builder, 16, "col-md-2", "Service", _nService, v => _nService = v);
            AddField(builder, 17, "col-md-3", "Regexp", _nRegexp, v => _nRegexp = v);
            AddField(builder, 18, "col-md-6", "Replacement (optional)", _nRepl, v => _nRepl = v);
            builder.CloseElement();
        }
        else if (OptionName == "caa-record")
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "row g-2");
            AddField(builder, 22, "col-md-3", "Name", _cName, v => _cName = v);
            AddField(builder, 23, "col-md-1", "Flags", _cFlags, v => _cFlags = v);
            AddField(builder, 24, "col-md-2", "Tag", _cTag, v => _cTag = v);
            AddField(builder, 25, "col-md-6", "Value", _cValue, v => _cValue = v);
            builder.CloseElement();
        }
        else if (OptionName == "dns-rr")
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "row g-2");
            AddField(builder, 32, "col-md-3", "Name", _dName, v => _dName = v);
            AddField(builder, 33, "col-md-2", "RR number", _dNum, v => _dNum = v);
            AddField(builder, 34, "col-md-7", "Hex data (optional)", _dHex, v => _dHex = v);
            builder.CloseElement();
        }
        else if (OptionName == "dynamic-host")
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "row g-2");
            AddField(builder, 42, "col-md-2", "Name", _yName, v => _yName = v);
            AddField(builder, 43, "col-md-2", "IPv4", _yV4, v => _yV4 = v);
            AddField(builder, 44, "col-md-2", "IPv6", _yV6, v => _yV6 = v);
            AddField(builder, 45, "col-md-3", "Interface", _yIface, v => _yIface = v);
            builder.CloseElement();
        }
        else if (OptionName == "interface-name")
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "row g-2");
            AddField(builder, 52, "col-md-4", "DNS name", _iName, v => _iName = v);
            AddField(builder, 53, "col-md-4", "Interface[/4|/6]", _iIface, v => _iIface = v);
            builder.CloseElement();
        }
        else if (OptionName == "synth-domain")
        {
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "row g-2");
            AddField(builder, 62, "col-md-3", "Domain", _sDomain, v => _sDomain = v);
            AddField(builder, 63, "col-md-3", "Address range", _sRange, v => _sRange = v);
            AddField(builder, 64, "col-md-4", "Prefix (optional)", _sPrefix, v => _sPrefix = v);
            builder.CloseElement();
        }
        else if (OptionName == "auth-zone")
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "row g-2");
            AddField(builder, 72, "col-md-3", "Domain", _zDomain, v => _zDomain = v);
            AddField(builder, 73, "col-md-9", "Subnets / exclude:… (comma-separated)", _zRest, v => _zRest = v);
            builder.CloseElement();
        }
        else if (OptionName == "auth-soa")
        {
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "row g-2");
            AddField(builder, 82, "col-md-2", "Serial", _aSerial, v => _aSerial = v);
            AddField(builder, 83, "col-md-3", "Hostmaster", _aHm, v => _aHm = v);
            AddField(builder, 84, "col-md-2", "Refresh", _aRef, v => _aRef = v);
            AddField(builder, 85, "col-md-2", "Retry", _aRetry, v => _aRetry = v);
            AddField(builder, 86, "col-md-2", "Expiry", _aEx, v => _aEx = v);
            builder.CloseElement();
        }
        else if (OptionName == "auth-sec-servers")
        {
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "row g-2");
            AddField(builder, 92, "col-md-12", "Domains (comma-separated)", _secDom, v => _secDom = v);
            builder.CloseElement();
        }
        else if (OptionName == "auth-peer")
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "row g-2");
            AddField(builder, 102, "col-md-12", "IPs (comma-separated)", _peerIp, v => _peerIp = v);
            builder.CloseElement();
        }

        // The buttons and the error paragraph render for every option, including unknown ones.
        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "mt-2 d-flex gap-1");
        builder.OpenElement(112, "button");
        builder.AddAttribute(113, "type", "button");
        builder.AddAttribute(114, "class", "btn btn-sm btn-primary");
        // SaveAsync reads the current field values at click time. Because each input writes its
        // field on every keystroke, no blur is needed before saving.
        builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddContent(116, "Save");
        builder.CloseElement();
        builder.OpenElement(117, "button");
        builder.AddAttribute(118, "type", "button");
        builder.AddAttribute(119, "class", "btn btn-sm btn-outline-secondary");
        // Wraps the parent's callback with this component as receiver, so clicking Cancel invokes
        // it directly and no field is reset here.
        builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddContent(121, "Cancel");
        builder.CloseElement();
        builder.CloseElement();

        if (_error != null)
        {
            builder.OpenElement(130, "p");
            builder.AddAttribute(131, "class", "text-danger small mt-2 mb-0");
            builder.AddContent(132, _error);
            builder.CloseElement();
        }
    }

    private void AddField(RenderTreeBuilder builder, int sequence, string columnClass, string label, string value, Action<string> setValue)
    {
        // The region gives the inner elements their own sequence space. The same 0–6 numbers can
        // then repeat for every field without clashing in the diff.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", columnClass);
        // The label is inserted as raw markup. The shown callers pass only fixed literal text.
        builder.AddMarkupContent(2, "<label class=\"form-label small mb-0\">" + label + "</label>");
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "class", "form-control form-control-sm");
        builder.AddAttribute(5, "value", BindConverter.FormatValue(value));
        // The binder converts each input event's text and passes it to setValue, which assigns the
        // matching private field, for example _nOrder.
        builder.AddAttribute(6, "oninput", EventCallback.Factory.CreateBinder(this, setValue, value));
        // Marks "value" as the attribute the oninput handler updates. This is the same pairing a
        // bind directive produces, so the renderer keeps the typed text in step with the field.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override void OnParametersSet()
    {
        // Only naptr-record and caa-record get a different title, NAPTR and CAA. Every other case,
        // including unknown options, shows OptionName itself.
        _title = OptionName switch
        {
            "naptr-record" => "NAPTR",
            "caa-record" => "CAA",
            "dns-rr" => "dns-rr",
            "dynamic-host" => "dynamic-host",
            "interface-name" => "interface-name",
            "synth-domain" => "synth-domain",
            "auth-zone" => "auth-zone",
            "auth-soa" => "auth-soa",
            "auth-sec-servers" => "auth-sec-servers",
            "auth-peer" => "auth-peer",
            _ => OptionName,
        };

        // This key is handed to the guard together with Existing. When the guard returns false the
        // method stops here, so any text the user has typed survives a parent re-render.
        var key = "add:" + OptionName;
        if (!DnsRecordEditorSyncGuard.ShouldReseedFromExisting(ref _boundRowKey, Existing, key))
            return;

        // From here on runs only on a reseed: the error is dropped and the fields are refilled.
        _error = null;
        // Only the field group matching the payload's runtime type is overwritten. Fields of other
        // groups keep whatever they held before.
        switch (Existing?.Payload)
        {
            case NaptrPayload p:
                _nName = p.Name;
                _nOrder = p.Order;
                _nPref = p.Preference;
                _nFlags = p.Flags;
                _nService = p.Service;
                _nRegexp = p.Regexp;
                // Optional payload members come back as null and are shown as empty inputs. On
                // save, blank inputs become null again, which keeps the round trip symmetric.
                _nRepl = p.Replacement ?? "";
                break;
            case CaaPayload p:
                _cName = p.Name;
                _cFlags = p.Flags;
                _cTag = p.Tag;
                _cValue = p.Value;
                break;
            case DnsRrPayload p:
                _dName = p.Name;
                _dNum = p.RrNumber;
                _dHex = p.HexData ?? "";
                break;
            case DynamicHostPayload p:
                _yName = p.Name;
                _yV4 = p.IPv4 ?? "";
                _yV6 = p.IPv6 ?? "";
                _yIface = p.Interface;
                break;
            case InterfaceNamePayload p:
                _iName = p.DnsName;
                _iIface = p.InterfaceSpec;
                break;
            case SynthDomainPayload p:
                _sDomain = p.Domain;
                _sRange = p.AddressRange;
                _sPrefix = p.Prefix ?? "";
                break;
            case AuthZonePayload p:
                _zDomain = p.Domain;
                _zRest = p.SubnetsAndExcludes.Count > 0
                    ? string.Join(",", p.SubnetsAndExcludes)
                    : "";
                break;
            case AuthSoaPayload p:
                _aSerial = p.Serial;
                _aHm = p.Hostmaster ?? "";
                _aRef = p.Refresh ?? "";
                _aRetry = p.Retry ?? "";
                _aEx = p.Expiry ?? "";
                break;
            case AuthSecServersPayload p:
                _secDom = string.Join(",", p.Domains);
                break;
            case AuthPeerPayload p:
                _peerIp = string.Join(",", p.Ips);
                break;
            default:
                // Reached when Existing is null, or when its payload is none of the listed types.
                // Only the first case clears anything, because ClearIfNew returns early when a row
                // exists.
                ClearIfNew();
                break;
        }
    }

    private void ClearIfNew()
    {
        // With an existing row whose payload did not match, the fields are left untouched rather
        // than blanked.
        if (Existing is not null)
            return;
        // Every group is cleared, not just the active one. A later switch to another OptionName
        // for a new record therefore starts empty.
        _nName = _nOrder = _nPref = _nFlags = _nService = _nRegexp = _nRepl = "";
        _cName = _cFlags = _cTag = _cValue = "";
        _dName = _dNum = _dHex = "";
        _yName = _yV4 = _yV6 = _yIface = "";
        _iName = _iIface = "";
        _sDomain = _sRange = _sPrefix = "";
        _zDomain = _zRest = "";
        _aSerial = _aHm = _aRef = _aRetry = _aEx = "";
        _secDom = "";
        _peerIp = "";
    }

    private DnsRecordFamily FamilyForOption()
    {
        // An unknown option maps to Cname. SaveAsync reaches this call only after a payload was
        // built, which happens only for the ten known options, so that fallback is not hit from
        // there.
        return OptionName switch
        {
            "naptr-record" => DnsRecordFamily.Naptr,
            "caa-record" => DnsRecordFamily.Caa,
            "dns-rr" => DnsRecordFamily.DnsRr,
            "dynamic-host" => DnsRecordFamily.DynamicHost,
            "interface-name" => DnsRecordFamily.InterfaceName,
            "synth-domain" => DnsRecordFamily.SynthDomain,
            "auth-zone" => DnsRecordFamily.AuthZone,
            "auth-soa" => DnsRecordFamily.AuthSoa,
            "auth-sec-servers" => DnsRecordFamily.AuthSecServers,
            "auth-peer" => DnsRecordFamily.AuthPeer,
            _ => DnsRecordFamily.Cname,
        };
    }

    private async Task SaveAsync()
    {
        // Cleared before validation, so a successful save leaves no stale message even though no
        // re-render is forced here.
        _error = null;
        DnsRecordPayload payload;
        try
        {
            // Required fields are only trimmed, so empty text passes through as "". Optional
            // fields that are blank or whitespace become null. List fields are split on commas
            // with entries trimmed and empty entries dropped. Example: " a.com, ,b.com " gives
            // ["a.com","b.com"], and "   " gives an empty array.
            payload = OptionName switch
            {
                "naptr-record" => new NaptrPayload(
                    _nName.Trim(),
                    _nOrder.Trim(),
                    _nPref.Trim(),
                    _nFlags.Trim(),
                    _nService.Trim(),
                    _nRegexp.Trim(),
                    string.IsNullOrWhiteSpace(_nRepl) ? null : _nRepl.Trim()),
                "caa-record" => new CaaPayload(_cName.Trim(), _cFlags.Trim(), _cTag.Trim(), _cValue.Trim()),
                "dns-rr" => new DnsRrPayload(
                    _dName.Trim(),
                    _dNum.Trim(),
                    string.IsNullOrWhiteSpace(_dHex) ? null : _dHex.Trim()),
                "dynamic-host" => new DynamicHostPayload(
                    _yName.Trim(),
                    string.IsNullOrWhiteSpace(_yV4) ? null : _yV4.Trim(),
                    string.IsNullOrWhiteSpace(_yV6) ? null : _yV6.Trim(),
                    _yIface.Trim()),
                "interface-name" => new InterfaceNamePayload(_iName.Trim(), _iIface.Trim()),
                "synth-domain" => new SynthDomainPayload(
                    _sDomain.Trim(),
                    _sRange.Trim(),
                    string.IsNullOrWhiteSpace(_sPrefix) ? null : _sPrefix.Trim()),
                "auth-zone" => new AuthZonePayload(
                    _zDomain.Trim(),
                    string.IsNullOrWhiteSpace(_zRest) ? [] : _zRest.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)),
                "auth-soa" => new AuthSoaPayload(
                    _aSerial.Trim(),
                    string.IsNullOrWhiteSpace(_aHm) ? null : _aHm.Trim(),
                    string.IsNullOrWhiteSpace(_aRef) ? null : _aRef.Trim(),
                    string.IsNullOrWhiteSpace(_aRetry) ? null : _aRetry.Trim(),
                    string.IsNullOrWhiteSpace(_aEx) ? null : _aEx.Trim()),
                "auth-sec-servers" => new AuthSecServersPayload(string.IsNullOrWhiteSpace(_secDom)
                    ? []
                    : _secDom.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)),
                "auth-peer" => new AuthPeerPayload(string.IsNullOrWhiteSpace(_peerIp)
                    ? []
                    : _peerIp.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)),
                _ => throw new InvalidOperationException("Unsupported option " + OptionName),
            };
        }
        catch
        {
            // Any exception raised while building the payload ends up here, including the
            // unsupported-option throw. The method returns without calling OnSave, and the message
            // renders below the buttons.
            _error = "Invalid input.";
            return;
        }

        // Worked out after the payload succeeds, so it always matches one of the ten known
        // options.
        var fam = FamilyForOption();
        var isAdd = Existing is null;
        // For an add, the row gets a synthetic key of OptionName plus ":new" and fixed placeholder
        // values. For an edit, the with-expression copies every other member of Existing unchanged
        // and swaps only Payload.
        var row = Existing is null
            ? new DnsRecordRow(
                OptionName + ":new",
                OptionName + ":new",
                OptionName,
                fam,
                -1,
                "",
                null,
                null,
                null,
                false,
                true,
                payload,
                Array.Empty<DnsRecordIssue>(),
                "")
            : Existing with { Payload = payload };

        // The add flag is taken from Existing before the row is built, so the parent can tell the
        // two cases apart without inspecting the key.
        await OnSave.InvokeAsync(new DnsRecordEditorResult(row, isAdd));
    }
}
