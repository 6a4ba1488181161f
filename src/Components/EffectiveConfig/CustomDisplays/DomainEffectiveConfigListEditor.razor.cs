/*
 * Renders the values of a dnsmasq domain option as an ordered list in which each writable row can
 * be edited in place or removed, with a final row for adding a value. The parent supplies rows
 * through SourceItems. OnParametersSet copies them into _displayItems, which drives rendering and
 * from which every save builds the complete value list sent back through OnValuesChanged. The add
 * form and the inline edit of a row share one set of draft fields, filled either from Guided
 * inputs or from a Raw line, and DomainRuleFields turns them into a config line. Each save builds
 * the line, checks required parts, normalizes through Behavior, validates through Validator,
 * rejects duplicates when they are disallowed, then updates the local list, notifies the parent
 * and closes the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using DnsmasqWebUI.Components.Shared;
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.EffectiveConfig;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Editing.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Components.EffectiveConfig.CustomDisplays;

/// <summary>
/// Multi-value editor for the dnsmasq <c>domain</c> option. Guided mode builds
/// <c>domain,scope</c> lines (optional <c>#</c> for resolv.conf search list hints);
/// Raw mode preserves lines that the guided fields cannot represent.
/// </summary>
public class DomainEffectiveConfigListEditor : ComponentBase
{
    /// <summary>
    /// Render key for the add row, kept apart from the per-row keys so diffing never confuses the
    /// add row with a value row.
    /// </summary>
    private const string AddItemKey = "domain-add-item";
    /// <summary>
    /// Within this window a repeat of the last shown validation message is suppressed, so repeated
    /// clicks on save do not stack identical error toasts.
    /// </summary>
    private static readonly TimeSpan ValidationToastDedupeWindow = TimeSpan.FromSeconds(2);

    private const string DomainRuleEditorHelpText = "domain= sets the suffix dnsmasq uses for DHCP and local DNS naming. Guided mode builds the rule from fields; Raw line mode lets you enter the exact dnsmasq config line directly.";
    private const string LocalSuffixHelpText = "Appending ,local behaves like a matching --local rule for this domain, making dnsmasq answer locally instead of forwarding it upstream. This is uncommon for an unconditional domain= rule.";
    private const string HashDomainHelpText = "Use # as the domain value to take the search domain from resolv.conf instead of hard-coding a suffix in dnsmasq.";
    
    [Parameter] public IReadOnlyList<ValueWithSource> SourceItems { get; set; }
    [Parameter] public bool IsEditMode { get; set; }
    [Parameter] public IMultiValueEditBehavior Behavior { get; set; }
    [Parameter] public IMultiValueOptionValidator Validator { get; set; }
    /// <summary>
    /// FieldKey is only declared here; nothing in this component reads it.
    /// </summary>
    [Parameter] public string FieldKey { get; set; }
    /// <summary>
    /// Receives the full replacement list of values after every add, edit or remove, never a single
    /// changed item.
    /// </summary>
    [Parameter] public EventCallback<IReadOnlyList<string>> OnValuesChanged { get; set; }
    
    [Parameter] public string OptionName { get; set; } = "domain";
    [Parameter] public string ReadonlyBadgeAnchorIdBase { get; set; } = "";
    /// <summary>
    /// When false, the add row is not rendered at all and an empty list shows a "(none)"
    /// placeholder instead.
    /// </summary>
    [Parameter] public bool AllowAddManagedValue { get; set; } = true;
    
    [Inject] private INotificationService NotificationService { get; set; }
    
    /// <summary>
    /// Index into _displayItems of the row whose inline form is open, or null when no row is being
    /// edited.
    /// </summary>
    private int? _editingIndex;
    private bool _addingNew;
    /// <summary>
    /// Ensures the add form opens automatically at most once, so a user who cancels it on an empty
    /// list is not forced back into it on later parameter updates.
    /// </summary>
    private bool _didAutoOpenAdd;
    private string _lastValidationErrorMessage;
    /// <summary>
    /// Starts at MinValue so the first error is always outside the dedupe window.
    /// </summary>
    private DateTime _lastValidationErrorUtc = DateTime.MinValue;

    /// <summary>
    /// Local working copy of the rows; saves and removals change it directly so the list updates at
    /// once, and it is replaced whenever parameters are set again.
    /// </summary>
    private List<ValueWithSource> _displayItems = new List<ValueWithSource>();

    /// <summary>
    /// The _draft fields hold the state of whichever form is open, the add form or one row's inline
    /// edit, since both render through RenderDraftFields.
    /// </summary>
    private bool _draftUseRaw;
    private string _draftRawLine = "";
    private string _draftDomain = "";
    private string _draftScopeSelect = "unconditional";
    /// <summary>
    /// Holds the subnet/IP or the interface name, depending on _draftScopeSelect; both scopes share
    /// this one field.
    /// </summary>
    private string _draftMiddle = "";
    private bool _draftAddLocal;

    /// <summary>
    /// Builds a new list on every access, so callers can hold a snapshot that later edits to
    /// _displayItems do not alter.
    /// </summary>
    private IReadOnlyList<string> _currentValues => _displayItems.Select(x => x.Value).ToList();

    protected override void OnParametersSet()
    {
        // A null SourceItems is treated as an empty list so the rest of the component never has to
        // check for null.
        _displayItems = (SourceItems ?? Array.Empty<ValueWithSource>()).ToList();
        // Example: an empty SourceItems with AllowAddManagedValue true opens the add form with a
        // fresh Guided draft on the first parameter set only.
        if (!_didAutoOpenAdd && (SourceItems?.Count ?? 0) == 0 && AllowAddManagedValue)
        {
            _didAutoOpenAdd = true;
            _addingNew = true;
            ResetDraftForNew();
        }
    }
    
    /// <summary>
    /// Sequence numbers are fixed literals per call site, as the diffing algorithm requires; the
    /// draft form uses its own region so its numbering can restart at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ec-field-value ec-field-value-multi ec-domain-rule-editor");
        // Stops clicks inside the editor from bubbling to enclosing elements, so interacting with
        // the form does not also trigger click handlers on the parent.
        builder.AddEventStopPropagationAttribute(2, "onclick", true);
        builder.OpenElement(3, "ol");
        builder.AddAttribute(4, "class", "ec-field-value-list ec-domain-rule-list");
        if (_displayItems.Count > 0)
        {
            for (var i = 0; i < _displayItems.Count; i++)
            {
                var item = _displayItems[i];
                // Example: with ReadonlyBadgeAnchorIdBase "opt" the third row gets "opt-2"; with
                // the default empty base it becomes "-2".
                var anchorBase  = $"{ReadonlyBadgeAnchorIdBase}-{i}";
                var isReadOnly  = item.Source?.IsReadOnly ?? false;
                // Copied into locals so each lambda below captures this row's index and value
                // rather than the shared loop variable.
                var rowIndex    = i;
                var rowValue    = item.Value;
                // A read-only row never renders its form, even if _editingIndex happens to point
                // at it.
                var isEditing   = _editingIndex == rowIndex && !isReadOnly;

                builder.OpenElement(5, "li");
                builder.AddAttribute(6, "class", "ec-domain-rule-row " + (isEditing ? "ec-domain-rule-row-editing" : ""));
                // Rows are keyed by position, so after a removal the keys of the rows below shift
                // up by one.
                builder.SetKey(anchorBase);
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "ec-domain-rule-row-body");
                if (isEditing)
                {
                    builder.OpenElement(9, "div");
                    builder.AddAttribute(10, "class", "ec-domain-rule-form");
                    // The idBase is the row's anchor, keeping input ids and label "for" targets
                    // unique per row.
                    RenderDraftFields(builder, anchorBase);
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "ec-domain-rule-actions");
                    builder.OpenComponent<StatusBadge>(13);
                    builder.AddComponentParameter(14, "Kind", StatusBadgeKind.ActionOk);
                    builder.AddComponentParameter(15, "Text", "save");
                    builder.AddComponentParameter(16, "Clickable", true);
                    builder.AddComponentParameter(17, "Title", "Apply change");
                    builder.AddComponentParameter(18, "AriaLabel", "Apply change");
                    builder.AddComponentParameter(19, "PreventBlurOnMouseDown", true);
                    // PreventBlurOnMouseDown on these badges keeps focus in the form while the
                    // button is pressed.
                    builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create(this, () => SaveEdit(rowIndex)));
                    builder.AddComponentParameter(21, "Class", "status-badge-inline");
                    builder.CloseComponent();
                    builder.AddMarkupContent(22, "\n");
                    builder.OpenComponent<StatusBadge>(23);
                    builder.AddComponentParameter(24, "Kind", StatusBadgeKind.ActionCancel);
                    builder.AddComponentParameter(25, "Text", "cancel");
                    builder.AddComponentParameter(26, "Clickable", true);
                    builder.AddComponentParameter(27, "Title", "Discard edit");
                    builder.AddComponentParameter(28, "AriaLabel", "Cancel edit");
                    builder.AddComponentParameter(29, "PreventBlurOnMouseDown", true);
                    builder.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create(this, CancelInline));
                    builder.AddComponentParameter(31, "Class", "status-badge-inline");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "class", "ec-domain-rule-summary");
                    builder.OpenElement(34, "span");
                    builder.AddAttribute(35, "class", "ec-field-value-item");
                    // Shows the summary produced by DomainRuleFields.FormatSummary rather than the
                    // raw config text.
                    builder.AddContent(36, DisplayLine(rowValue));
                    builder.CloseElement();
                    // The raw config line is also shown, muted, only when the summary differs from
                    // it, so lines whose summary equals the raw text are not shown twice.
                    if (!string.Equals(DomainRuleFields.FormatSummary(rowValue), rowValue, StringComparison.Ordinal))
                    {
                        builder.OpenElement(37, "code");
                        builder.AddAttribute(38, "class", "text-muted small");
                        builder.AddContent(39, rowValue);
                        builder.CloseElement();
                    }
                    builder.OpenElement(40, "span");
                    builder.AddAttribute(41, "class", "status-badge-inline");
                    builder.OpenComponent<OptionStateBadge>(42);
                    builder.AddComponentParameter(43, "AnchorId", anchorBase);
                    builder.AddComponentParameter(44, "Source", item.Source);
                    builder.AddComponentParameter(45, "OptionName", OptionName);
                    builder.AddComponentParameter(46, "Value", rowValue);
                    builder.AddComponentParameter(47, "IsInteractive", IsEditMode);
                    builder.AddComponentParameter(48, "ShowEditableBadge", !isReadOnly);
                    builder.AddComponentParameter(49, "EditableAsButton", !isReadOnly);
                    // Read-only rows get an empty callback, so the state badge offers no way to
                    // start an edit for them.
                    builder.AddComponentParameter(50, "OnEditableClickRequested", isReadOnly ? default(EventCallback) : EventCallback.Factory.Create(this, () =>
                    {
                        BeginEdit(rowIndex, rowValue);
                        return Task.CompletedTask;
                    }));
                    builder.CloseComponent();
                    // Read-only rows get no remove badge; RemoveAt checks the same flag again.
                    if (!isReadOnly)
                    {
                        builder.OpenComponent<StatusBadge>(51);
                        builder.AddComponentParameter(52, "Kind", StatusBadgeKind.ActionRevert);
                        builder.AddComponentParameter(53, "Text", "remove");
                        builder.AddComponentParameter(54, "Clickable", true);
                        builder.AddComponentParameter(55, "Title", "Remove this value");
                        builder.AddComponentParameter(56, "AriaLabel", "Remove");
                        builder.AddComponentParameter(57, "PreventBlurOnMouseDown", true);
                        builder.AddComponentParameter(58, "OnClick", EventCallback.Factory.Create(this, () => RemoveAt(rowIndex)));
                        builder.AddComponentParameter(59, "Class", "status-badge-inline");
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else if (!AllowAddManagedValue)
        {
            // An empty list with AllowAddManagedValue true shows no placeholder, because the add
            // row below fills that space.
            builder.AddMarkupContent(60, "<li class=\"ec-multi-list-row ec-multi-list-empty-hint\"><span class=\"text-muted\">(none)</span></li>");
        }

        if (AllowAddManagedValue)
        {
            builder.OpenElement(61, "li");
            builder.AddAttribute(62, "class", "ec-multi-list-row ec-multi-list-add-item " + (_addingNew ? "ec-multi-list-row-with-controls" : ""));
            builder.SetKey(AddItemKey);
            // While adding, the form replaces the "add item" badge in the same keyed row.
            if (_addingNew)
            {
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "ec-domain-rule-form");
                // The fixed "domain-add" base keeps the add form's ids apart from those of any
                // row's inline form.
                RenderDraftFields(builder, "domain-add");
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "ec-domain-rule-actions");
                builder.OpenComponent<StatusBadge>(67);
                builder.AddComponentParameter(68, "Kind", StatusBadgeKind.ActionOk);
                builder.AddComponentParameter(69, "Text", "add");
                builder.AddComponentParameter(70, "Clickable", true);
                builder.AddComponentParameter(71, "Title", "Add this value");
                builder.AddComponentParameter(72, "AriaLabel", "Add");
                builder.AddComponentParameter(73, "PreventBlurOnMouseDown", true);
                builder.AddComponentParameter(74, "OnClick", EventCallback.Factory.Create(this, SaveNew));
                builder.AddComponentParameter(75, "Class", "status-badge-inline");
                builder.CloseComponent();
                builder.AddMarkupContent(76, "\n");
                builder.OpenComponent<StatusBadge>(77);
                builder.AddComponentParameter(78, "Kind", StatusBadgeKind.ActionCancel);
                builder.AddComponentParameter(79, "Text", "cancel");
                builder.AddComponentParameter(80, "Clickable", true);
                builder.AddComponentParameter(81, "Title", "Discard");
                builder.AddComponentParameter(82, "AriaLabel", "Cancel");
                builder.AddComponentParameter(83, "PreventBlurOnMouseDown", true);
                builder.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create(this, CancelInline));
                builder.AddComponentParameter(85, "Class", "status-badge-inline");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<StatusBadge>(86);
                builder.AddComponentParameter(87, "Kind", StatusBadgeKind.Editable);
                builder.AddComponentParameter(88, "Text", "add item");
                builder.AddComponentParameter(89, "Clickable", true);
                builder.AddComponentParameter(90, "Title", "Add a new value");
                builder.AddComponentParameter(91, "AriaLabel", "Add item");
                builder.AddComponentParameter(92, "OnClick", EventCallback.Factory.Create(this, BeginAdd));
                builder.AddComponentParameter(93, "Class", "status-badge-inline ec-multi-list-add-btn");
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the mode toggle and then either the raw line input or the guided fields, all bound
    /// to the shared _draft fields, so the same markup serves both inline edit and add.
    /// </summary>
    private void RenderDraftFields(RenderTreeBuilder builder, string idBase)
    {
        // The region gives this method its own sequence number space, so its numbers starting at 0
        // do not clash with those of BuildRenderTree.
        builder.OpenRegion(0);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ec-domain-rule-toolbar");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "ec-domain-rule-toolbar__group");
        builder.AddMarkupContent(4, "<span class=\"form-label mb-0\">Editor mode</span>\n");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "type", "button");
        builder.AddAttribute(7, "class", "btn btn-link btn-sm text-muted ec-domain-rule-help p-0 border-0");
        builder.AddAttribute(8, "title", DomainRuleEditorHelpText);
        builder.AddAttribute(9, "aria-label", DomainRuleEditorHelpText);
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDomainRuleEditorHelp));
        builder.AddMarkupContent(11, "<i class=\"bi bi-question-circle\" aria-hidden=\"true\"></i>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "ec-domain-rule-mode-toggle");
        builder.AddAttribute(15, "role", "group");
        builder.AddAttribute(16, "aria-label", "Domain rule editor mode");
        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "type", "button");
        // Concatenating null leaves just the base classes, so only the active mode's button gets
        // the active class.
        builder.AddAttribute(19, "class", "btn btn-sm ec-domain-rule-mode-btn " + (!_draftUseRaw ? "ec-domain-rule-mode-btn--active" : null));
        builder.AddAttribute(20, "aria-pressed", !_draftUseRaw ? "true" : "false");
        // Mode changes go through OnDraftUseRawChanged, which carries the draft across into the
        // other representation.
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDraftUseRawChanged(false)));
        builder.AddContent(22, "Guided");
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n");
        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "type", "button");
        builder.AddAttribute(26, "class", "btn btn-sm ec-domain-rule-mode-btn " + (_draftUseRaw ? "ec-domain-rule-mode-btn--active" : null));
        builder.AddAttribute(27, "aria-pressed", _draftUseRaw ? "true" : "false");
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDraftUseRawChanged(true)));
        builder.AddContent(29, "Raw line");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        if (_draftUseRaw)
        {
            builder.OpenElement(30, "input");
            builder.AddAttribute(31, "class", "form-control form-control-sm font-monospace");
            builder.AddAttribute(32, "placeholder", "domain[,subnet|IP|interface[,local]]");
            builder.AddAttribute(33, "value", BindConverter.FormatValue(_draftRawLine));
            // Updates _draftRawLine on every keystroke; SetUpdatesAttributeName tells the renderer
            // this handler updates "value", so it does not overwrite the browser's live input.
            builder.AddAttribute(34, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _draftRawLine = value, _draftRawLine));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(35, "div");
            builder.OpenElement(36, "label");
            builder.AddAttribute(37, "class", "form-label");
            builder.AddAttribute(38, "for", idBase + "-dom");
            builder.AddContent(39, "Domain");
            builder.CloseElement();
            builder.AddMarkupContent(40, "\n");
            builder.OpenElement(41, "input");
            builder.AddAttribute(42, "id", idBase + "-dom");
            builder.AddAttribute(43, "class", "form-control form-control-sm");
            builder.AddAttribute(44, "placeholder", "e.g. home.arpa or #");
            builder.AddAttribute(45, "value", BindConverter.FormatValue(_draftDomain));
            builder.AddAttribute(46, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _draftDomain = value, _draftDomain));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(47, "\n");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "ec-domain-rule-hint-row");
            builder.AddMarkupContent(50, "<div class=\"ec-domain-rule-hint\">Use <code>#</code> to take the search domain from resolv.conf.</div>\n");
            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "type", "button");
            builder.AddAttribute(53, "class", "btn btn-link btn-sm text-muted ec-domain-rule-help p-0 border-0");
            builder.AddAttribute(54, "title", HashDomainHelpText);
            builder.AddAttribute(55, "aria-label", HashDomainHelpText);
            builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowHashDomainHelp));
            builder.AddMarkupContent(57, "<i class=\"bi bi-question-circle\" aria-hidden=\"true\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(58, "\n");

            builder.OpenElement(59, "div");
            builder.OpenElement(60, "label");
            builder.AddAttribute(61, "class", "form-label");
            builder.AddAttribute(62, "for", idBase + "-scope");
            builder.AddContent(63, "Applies to");
            builder.CloseElement();
            builder.AddMarkupContent(64, "\n");
            builder.OpenElement(65, "select");
            builder.AddAttribute(66, "id", idBase + "-scope");
            builder.AddAttribute(67, "class", "form-select form-select-sm");
            builder.AddAttribute(68, "value", BindConverter.FormatValue(_draftScopeSelect));
            // A scope change also runs OnDraftScopeAfterChange to clear fields that do not apply
            // to the new scope.
            builder.AddAttribute(69, "onchange", EventCallback.Factory.CreateBinder(this, (string value) =>
            {
                _draftScopeSelect = value;
                OnDraftScopeAfterChange();
            }, _draftScopeSelect));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(70, "option");
            builder.AddAttribute(71, "value", "unconditional");
            builder.AddContent(72, "Any client address (default)");
            builder.CloseElement();
            builder.OpenElement(73, "option");
            builder.AddAttribute(74, "value", "range");
            builder.AddContent(75, "Limit to this subnet or IP");
            builder.CloseElement();
            builder.OpenElement(76, "option");
            builder.AddAttribute(77, "value", "interface");
            builder.AddContent(78, "Limit to subnets on this interface");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The range scope offers both the address input and the local checkbox; the interface
            // scope offers only the name input.
            if (_draftScopeSelect == "range")
            {
                builder.OpenElement(79, "div");
                builder.OpenElement(80, "label");
                builder.AddAttribute(81, "class", "form-label");
                builder.AddAttribute(82, "for", idBase + "-mid");
                builder.AddContent(83, "Subnet or IP");
                builder.CloseElement();
                builder.AddMarkupContent(84, "\n");
                builder.OpenElement(85, "input");
                builder.AddAttribute(86, "id", idBase + "-mid");
                builder.AddAttribute(87, "class", "form-control form-control-sm");
                builder.AddAttribute(88, "placeholder", "e.g. 192.168.0.0/24 or 192.168.0.1");
                builder.AddAttribute(89, "value", BindConverter.FormatValue(_draftMiddle));
                builder.AddAttribute(90, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _draftMiddle = value, _draftMiddle));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(91, "\n");
                builder.AddMarkupContent(92, "<div class=\"ec-domain-rule-hint\">Single IP, CIDR, or start,end pair per dnsmasq docs.</div>");
                builder.CloseElement();
                builder.AddMarkupContent(93, "\n");
                builder.OpenElement(94, "div");
                builder.AddAttribute(95, "class", "form-check");
                builder.OpenElement(96, "input");
                builder.AddAttribute(97, "type", "checkbox");
                builder.AddAttribute(98, "class", "form-check-input");
                // A different id from the unconditional checkbox keeps each label tied to its own
                // checkbox.
                builder.AddAttribute(99, "id", idBase + "-loc");
                builder.AddAttribute(100, "checked", BindConverter.FormatValue(_draftAddLocal));
                builder.AddAttribute(101, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => _draftAddLocal = value, _draftAddLocal));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.AddMarkupContent(102, "\n");
                builder.OpenElement(103, "label");
                builder.AddAttribute(104, "class", "form-check-label");
                builder.AddAttribute(105, "for", idBase + "-loc");
                builder.AddMarkupContent(106, "\nAlso add matching <code>--local</code> forward and reverse DNS\n");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (_draftScopeSelect == "interface")
            {
                builder.OpenElement(107, "div");
                builder.OpenElement(108, "label");
                builder.AddAttribute(109, "class", "form-label");
                builder.AddAttribute(110, "for", idBase + "-if");
                builder.AddContent(111, "Interface");
                builder.CloseElement();
                builder.AddMarkupContent(112, "\n");
                builder.OpenElement(113, "input");
                builder.AddAttribute(114, "id", idBase + "-if");
                builder.AddAttribute(115, "class", "form-control form-control-sm");
                builder.AddAttribute(116, "placeholder", "e.g. eth0 or br0");
                builder.AddAttribute(117, "value", BindConverter.FormatValue(_draftMiddle));
                builder.AddAttribute(118, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _draftMiddle = value, _draftMiddle));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (_draftScopeSelect == "unconditional")
            {
                // The unconditional scope reuses _draftAddLocal for the ",local" suffix rather
                // than for the range-local option.
                builder.OpenElement(119, "div");
                builder.AddAttribute(120, "class", "form-check ec-domain-rule-local-check");
                builder.OpenElement(121, "input");
                builder.AddAttribute(122, "type", "checkbox");
                builder.AddAttribute(123, "class", "form-check-input");
                builder.AddAttribute(124, "id", idBase + "-loc2");
                builder.AddAttribute(125, "checked", BindConverter.FormatValue(_draftAddLocal));
                builder.AddAttribute(126, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => _draftAddLocal = value, _draftAddLocal));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.AddMarkupContent(127, "\n");
                builder.OpenElement(128, "label");
                builder.AddAttribute(129, "class", "form-check-label");
                builder.AddAttribute(130, "for", idBase + "-loc2");
                builder.AddMarkupContent(131, "\nAppend <code>,local</code>");
                builder.CloseElement();
                builder.AddMarkupContent(132, "\n");
                builder.OpenElement(133, "button");
                builder.AddAttribute(134, "type", "button");
                builder.AddAttribute(135, "class", "btn btn-link btn-sm text-muted ec-domain-rule-help p-0 border-0");
                builder.AddAttribute(136, "title", LocalSuffixHelpText);
                builder.AddAttribute(137, "aria-label", LocalSuffixHelpText);
                builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowLocalSuffixHelp));
                builder.AddMarkupContent(139, "<i class=\"bi bi-question-circle\" aria-hidden=\"true\"></i>");
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseRegion();
    }

    /// <summary>
    /// Summary text shown for a row not being edited.
    /// </summary>
    private static string DisplayLine(string rowValue) => DomainRuleFields.FormatSummary(rowValue);

    /// <summary>
    /// Returns the draft to an empty Guided, unconditional rule.
    /// </summary>
    private void ResetDraftForNew()
    {
        _draftUseRaw = false;
        _draftRawLine = "";
        _draftDomain = "";
        _draftScopeSelect = "unconditional";
        _draftMiddle = "";
        _draftAddLocal = false;
    }

    /// <summary>
    /// Closes the add form and loads the row's stored line into the draft, choosing Guided or Raw
    /// mode according to how that line parses.
    /// </summary>
    private void BeginEdit(int index, string current)
    {
        _addingNew = false;
        _editingIndex = index;
        LoadDraftFromLine(current);
    }

    /// <summary>
    /// Closes any inline edit and starts the add form from a blank draft.
    /// </summary>
    private void BeginAdd()
    {
        _editingIndex = null;
        _addingNew = true;
        ResetDraftForNew();
    }

    /// <summary>
    /// Closes both forms and resets the draft.
    /// </summary>
    private void CancelInline()
    {
        _editingIndex = null;
        _addingNew = false;
        // Clearing the last message lets the same validation error show again at once in the next
        // form session instead of being held back by the dedupe window.
        _lastValidationErrorMessage = null;
        ResetDraftForNew();
    }

    /// <summary>
    /// Fills the draft from a config line: lines that DomainRuleFields.Parse reports as raw go into
    /// Raw mode, and the rest are split into domain, scope, middle part and local flag.
    /// </summary>
    private void LoadDraftFromLine(string line)
    {
        var fields = DomainRuleFields.Parse(line);
        if (fields.IsRaw)
        {
            _draftUseRaw = true;
            // Falls back to the line itself when the parser returns no raw text.
            _draftRawLine = fields.RawLineFallback ?? line;
            _draftDomain = "";
            _draftScopeSelect = "unconditional";
            _draftMiddle = "";
            _draftAddLocal = false;
            return;
        }

        _draftUseRaw = false;
        _draftRawLine = "";
        _draftDomain = fields.DomainPart;
        // Any scope other than the two named ones is shown as "unconditional" in the select.
        _draftScopeSelect = fields.Scope switch
        {
            DomainRuleScope.AddressRangeOrIp => "range",
            DomainRuleScope.InterfaceName => "interface",
            _ => "unconditional"
        };
        _draftMiddle = fields.MiddlePart;
        _draftAddLocal = fields.AddLocalForRange;
    }

    /// <summary>
    /// Switching modes converts the draft: Guided to Raw writes the structured fields out as one
    /// config line, and Raw to Guided parses the trimmed line back into fields.
    /// </summary>
    private void OnDraftUseRawChanged(bool useRaw)
    {
        // Only an actual change converts; clicking the mode that is already active leaves the
        // draft untouched.
        if (useRaw && !_draftUseRaw)
        {
            var fields = BuildFieldsFromDraftStructured();
            _draftRawLine = fields.ToConfigLine();
        }
        else if (!useRaw && _draftUseRaw)
        {
            // For a line that parses as raw, LoadDraftFromLine clears the guided fields and sets
            // Raw mode, but the assignment below still sets the mode to the one requested.
            LoadDraftFromLine(_draftRawLine.Trim());
        }
        // Set last because LoadDraftFromLine also writes _draftUseRaw.
        _draftUseRaw = useRaw;
    }

    private void ShowDomainRuleEditorHelp() => NotificationService.ShowInfo(DomainRuleEditorHelpText);

    private void ShowLocalSuffixHelp() => NotificationService.ShowInfo(LocalSuffixHelpText);

    private void ShowHashDomainHelp() => NotificationService.ShowInfo(HashDomainHelpText);

    /// <summary>
    /// Keeps the draft consistent with what the chosen scope can express.
    /// </summary>
    private void OnDraftScopeAfterChange()
    {
        // The unconditional scope has no middle part, so a subnet or interface typed earlier is
        // discarded.
        if (_draftScopeSelect == "unconditional")
            _draftMiddle = "";
        // The interface scope has no local option, so the flag is cleared. Moving between range
        // and interface keeps _draftMiddle as typed.
        if (_draftScopeSelect == "interface")
            _draftAddLocal = false;
    }

    /// <summary>
    /// Turns the guided fields into DomainRuleFields, with domain and middle trimmed and null
    /// treated as empty.
    /// </summary>
    private DomainRuleFields BuildFieldsFromDraftStructured()
    {
        var domain = (_draftDomain ?? "").Trim();
        var middle = (_draftMiddle ?? "").Trim();
        var scope = _draftScopeSelect switch
        {
            "range" => DomainRuleScope.AddressRangeOrIp,
            "interface" => DomainRuleScope.InterfaceName,
            _ => DomainRuleScope.Unconditional
        };

        // Unconditional always gets an empty middle part, whatever _draftMiddle holds.
        if (scope == DomainRuleScope.Unconditional)
            return new DomainRuleFields(domain, DomainRuleScope.Unconditional, "", _draftAddLocal, null);
        // The interface scope never carries the local flag.
        if (scope == DomainRuleScope.InterfaceName)
            return new DomainRuleFields(domain, DomainRuleScope.InterfaceName, middle, false, null);
        // A range with no address but with the local box ticked becomes an unconditional rule with
        // local set, e.g. domain "lan", empty middle, ticked gives an unconditional local rule for
        // "lan".
        if (middle.Length == 0 && _draftAddLocal)
            return new DomainRuleFields(domain, DomainRuleScope.Unconditional, "", true, null);
        // A range with an empty middle and the box unticked still reaches here with an empty
        // middle part.
        return new DomainRuleFields(domain, DomainRuleScope.AddressRangeOrIp, middle, _draftAddLocal, null);
    }

    /// <summary>
    /// Chooses the source of the saved line by mode: the guided fields, or the raw line as typed.
    /// </summary>
    private DomainRuleFields BuildFieldsFromDraft()
    {
        if (!_draftUseRaw)
            return BuildFieldsFromDraftStructured();
        return DomainRuleFields.FromRawConfigLine(_draftRawLine);
    }

    /// <summary>
    /// Shows an error notification unless the same text was already shown within
    /// ValidationToastDedupeWindow.
    /// </summary>
    private void ShowValidationError(string message)
    {
        var now = DateTime.UtcNow;
        // Example: the same message shown at 0 s is suppressed at 1.5 s and shown again at 2.5 s,
        // since the timestamp only moves when a message is actually shown.
        if (string.Equals(_lastValidationErrorMessage, message, StringComparison.Ordinal)
            && now - _lastValidationErrorUtc < ValidationToastDedupeWindow)
            return;

        _lastValidationErrorMessage = message;
        _lastValidationErrorUtc = now;
        NotificationService.ShowError(message);
    }

    /// <summary>
    /// Replaces one row's value after running the same checks as SaveNew, with the row's own index
    /// excluded from validation and duplicate checks.
    /// </summary>
    private async Task SaveEdit(int index)
    {
        // Works on a copy so nothing is changed until every check has passed.
        var values = _currentValues.ToList();
        // Guards against an index that no longer exists, for example after the parent sent a
        // shorter list.
        if (index < 0 || index >= values.Count)
            return;

        var fields = BuildFieldsFromDraft();
        var normalized = fields.ToConfigLine();
        // An empty serialized line means no domain was given, in either mode.
        if (string.IsNullOrWhiteSpace(normalized))
        {
            ShowValidationError("Domain name (or #) is required.");
            return;
        }
        // Checked only in Guided mode; a raw line is taken as typed.
        if (!_draftUseRaw && _draftScopeSelect == "interface" && string.IsNullOrWhiteSpace(_draftMiddle))
        {
            ShowValidationError("Interface name is required for this scope.");
            return;
        }

        // Without a Behavior the line is only trimmed.
        normalized = Behavior?.Normalize(normalized) ?? normalized.Trim();
        // The index lets the validator skip the row being replaced when comparing against the
        // other values.
        var error = Validator?.ValidateItem(normalized, _currentValues, index);
        if (error != null)
        {
            ShowValidationError(error);
            return;
        }
        // Only an explicit false from Behavior disallows duplicates; with no Behavior they are
        // allowed. Comparison is ordinal and skips the edited row.
        if (Behavior?.AllowDuplicates == false
            && values.Where((v, i) => i != index).Any(v => string.Equals(v, normalized, StringComparison.Ordinal)))
        {
            ShowValidationError("Duplicate values are not allowed.");
            return;
        }

        // Both the outgoing list and the local rows are updated, so the row shows its new value
        // even before the parent sends new parameters.
        values[index] = normalized;
        // The with-expression keeps the row's source and changes only its value.
        _displayItems[index] = _displayItems[index] with { Value = normalized };
        await OnValuesChanged.InvokeAsync(values);
        // The form closes only after the parent callback finishes.
        CancelInline();
    }

    /// <summary>
    /// Appends a new value from the draft after the same required-field, normalization, validation
    /// and duplicate checks as SaveEdit.
    /// </summary>
    private async Task SaveNew()
    {
        var fields = BuildFieldsFromDraft();
        var line = fields.ToConfigLine();
        if (string.IsNullOrWhiteSpace(line))
        {
            ShowValidationError("Domain name (or #) is required.");
            return;
        }
        if (!_draftUseRaw && _draftScopeSelect == "interface" && string.IsNullOrWhiteSpace(_draftMiddle))
        {
            ShowValidationError("Interface name is required for this scope.");
            return;
        }

        line = Behavior?.Normalize(line) ?? line.Trim();
        var current = _currentValues;
        // Passing null as the index tells the validator that this is a new item rather than a
        // replacement.
        var error = Validator?.ValidateItem(line, current, null);
        if (error != null)
        {
            ShowValidationError(error);
            return;
        }
        // Ordinal comparison, so values that differ only by case both count as distinct.
        if (Behavior?.AllowDuplicates == false && current.Contains(line, StringComparer.Ordinal))
        {
            ShowValidationError("Duplicate values are not allowed.");
            return;
        }

        var values = current.ToList();
        values.Add(line);
        // A new row has no source, so it counts as writable and can be edited or removed at once.
        _displayItems.Add(new ValueWithSource(line, null));
        await OnValuesChanged.InvokeAsync(values);
        CancelInline();
    }

    /// <summary>
    /// Removes a writable row and sends the shortened list to the parent; read-only rows and
    /// out-of-range indexes are ignored.
    /// </summary>
    private async Task RemoveAt(int index)
    {
        if (index < 0 || index >= _displayItems.Count)
            return;

        var item = _displayItems[index];
        // Read-only rows cannot be removed, even if a call arrives for one.
        if (item?.Source?.IsReadOnly == true)
            return;

        // Taken from _displayItems right before removal so the list sent out matches the rows that
        // remain.
        var values = _displayItems.Select(x => x.Value).ToList();
        values.RemoveAt(index);
        _displayItems.RemoveAt(index);
        // A row being edited below the removed one moves up with it.
        if (_editingIndex > index) _editingIndex--;
        await OnValuesChanged.InvokeAsync(values);
        // Forces a re-render so the removal shows even if the parent does not send new parameters.
        StateHasChanged();
    }
}
