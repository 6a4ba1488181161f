/*
 * Renders an editable ordered list of string values for one option, with each value paired with
 * its source, and reports every accepted change to the parent as a complete new list through
 * OnValuesChanged. OnParametersSet copies SourceItems into a private display list, which the
 * render tree draws and the edit handlers change in place. The component tracks at most one open
 * input at a time: either an existing row (by index) or the trailing add row, and both share a
 * single draft string. A save trims or normalizes the draft, then checks it for emptiness, against
 * the optional validator and for duplicates before it updates the display list and the parent.
 * Validation failures go to the notification service as error toasts, and a repeat of the same
 * message within a short window is dropped.
 */
using DnsmasqWebUI.Components.Shared;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Editing.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public class EffectiveConfigMultiValueListEditor : ComponentBase
{
    /// <summary>
    /// Used only by ShowValidationError, which sends rejected input to it as error toasts.
    /// </summary>
    [Inject] private INotificationService NotificationService { get; set; } = default!;

    [Parameter]
    public IReadOnlyList<ValueWithSource> SourceItems { get; set; } = default!;

    [Parameter]
    public bool IsEditMode { get; set; }

    /// <summary>Per-option behavior: normalization (trim, etc.) and whether duplicates are allowed. Optional (null = no normalization, duplicates allowed).</summary>
    [Parameter]
    public IMultiValueEditBehavior? Behavior { get; set; }

    /// <summary>Validates an item value before save. Optional (null = no extra validation).</summary>
    [Parameter]
    public IMultiValueOptionValidator? Validator { get; set; }

    [Parameter]
    public string OptionName { get; set; } = "";

    [Parameter]
    public string FieldKey { get; set; } = "";

    [Parameter]
    public string ReadonlyBadgeAnchorIdBase { get; set; } = "";

    /// <summary>
    /// When false, hides the trailing add-item row.
    /// </summary>
    [Parameter]
    public bool AllowAddManagedValue { get; set; } = true;

    [Parameter]
    public EventCallback<IReadOnlyList<string>> OnValuesChanged { get; set; }

    /// <summary>
    /// Builds a new list from the display items on every read, so callers get a snapshot they can
    /// change without affecting _displayItems.
    /// </summary>
    private IReadOnlyList<string> _currentValues => _displayItems.Select(x => x.Value).ToList();

    private string _draftValue = "";
    /// <summary>
    /// The working copy that rendering and the edit handlers use. It is reset from SourceItems in
    /// OnParametersSet and changed in place by SaveEdit, SaveNew and RemoveAt.
    /// </summary>
    private List<ValueWithSource> _displayItems = [];
    /// <summary>
    /// Index of the row whose inline input is open, or null. It is never set while _addingNew is
    /// true, because BeginEdit and BeginAdd each clear the other.
    /// </summary>
    private int? _editingIndex;
    private bool _addingNew;
    private const string AddItemKey = "add-item";
    private const string CssScope = "b-c2sj244lgx";
    /// <summary>
    /// Ensures the add row opens automatically at most once for the component's lifetime, even if
    /// later parameter sets again bring an empty list.
    /// </summary>
    private bool _didAutoOpenAdd = false;
    /// <summary>
    /// Requests focus for the add input after the next render. OnAfterRenderAsync clears it.
    /// </summary>
    private bool _shouldFocusAddInput = false;
    private ElementReference _addNewInputRef;

    private string? _lastValidationErrorMessage;
    /// <summary>
    /// Time the last toast was shown. It is compared with _lastValidationErrorMessage to suppress
    /// repeats.
    /// </summary>
    private DateTime _lastValidationErrorUtc;
    /// <summary>
    /// A message equal to the previous one is suppressed only if it comes within 2 seconds. For
    /// example, a duplicate error at t=0 and t=1.5s shows one toast, but a duplicate error at t=0
    /// and t=2.5s shows two.
    /// </summary>
    private static readonly TimeSpan ValidationToastDedupeWindow = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Each Open/Add call carries a fixed sequence number tied to its place in this method, and
    /// Blazor uses these numbers to diff renders. New calls need their own unique constant rather
    /// than a renumbering that depends on the loop.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ec-field-value ec-field-value-multi ec-multi-list-editor");
        // Stops clicks inside the editor from bubbling to handlers on enclosing elements.
        builder.AddEventStopPropagationAttribute(2, "onclick", true);
        builder.AddAttribute(3, CssScope);
        builder.OpenElement(4, "ol");
        builder.AddAttribute(5, "class", "ec-field-value-list");
        builder.AddAttribute(6, CssScope);

        if (_displayItems.Count > 0)
        {
            for (var i = 0; i < _displayItems.Count; i++)
            {
                var item = _displayItems[i];
                // The row key and badge anchor come from the position, not the value. For a base
                // of "opt", the rows are "opt-0", "opt-1" and so on, so after a removal the later
                // rows take over the keys of the rows before them.
                var anchorId = $"{ReadonlyBadgeAnchorIdBase}-{i}";
                var isReadOnly = item.Source?.IsReadOnly ?? false;
                // Copied into locals so that each lambda below captures this row's index and
                // value, not the loop variable.
                var rowIndex = i;
                var rowValue = item.Value;
                // A read-only row never shows an input, even if _editingIndex points at it.
                var isEditing = _editingIndex == rowIndex && !isReadOnly;

                builder.OpenElement(7, "li");
                builder.AddAttribute(8, "class", "ec-multi-list-row " + (isEditing ? "ec-multi-list-row-with-controls" : ""));
                builder.AddAttribute(9, CssScope);
                builder.SetKey(anchorId);
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "ec-multi-list-row-body");
                builder.AddAttribute(12, CssScope);

                if (isEditing)
                {
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "ec-multi-list-row-controls");
                    builder.AddAttribute(15, CssScope);
                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", "ec-multi-list-input-group");
                    builder.AddAttribute(18, CssScope);
                    builder.OpenElement(19, "input");
                    builder.AddAttribute(20, "class", "form-control form-control-sm ec-multi-list-input");
                    builder.AddAttribute(21, "placeholder", DnsmasqOptionPlaceholders.Get(OptionName) ?? "Value");
                    builder.AddAttribute(22, "value", BindConverter.FormatValue(_draftValue));
                    // Binds on each keystroke, so _draftValue is current when the save badge is
                    // clicked, even without a change or blur event.
                    builder.AddAttribute(23, "oninput", EventCallback.Factory.CreateBinder(this, value => _draftValue = value, _draftValue));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddAttribute(24, CssScope);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(25, "\n");
                    builder.OpenElement(26, "span");
                    builder.AddAttribute(27, "class", "status-badge-inline");
                    builder.AddAttribute(28, CssScope);

                    builder.OpenComponent<StatusBadge>(29);
                    builder.AddComponentParameter(30, "Kind", StatusBadgeKind.ActionOk);
                    builder.AddComponentParameter(31, "Text", "save");
                    builder.AddComponentParameter(32, "Clickable", true);
                    builder.AddComponentParameter(33, "Title", "Apply change");
                    builder.AddComponentParameter(34, "AriaLabel", "Apply change");
                    builder.AddComponentParameter(35, "PreventBlurOnMouseDown", true);
                    builder.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create(this, () => SaveEdit(rowIndex)));
                    builder.AddComponentParameter(37, "Class", "status-badge-inline");
                    builder.CloseComponent();

                    builder.AddMarkupContent(38, "\n");

                    builder.OpenComponent<StatusBadge>(39);
                    builder.AddComponentParameter(40, "Kind", StatusBadgeKind.ActionCancel);
                    builder.AddComponentParameter(41, "Text", "cancel");
                    builder.AddComponentParameter(42, "Clickable", true);
                    builder.AddComponentParameter(43, "Title", "Discard edit");
                    builder.AddComponentParameter(44, "AriaLabel", "Cancel edit");
                    builder.AddComponentParameter(45, "PreventBlurOnMouseDown", true);
                    builder.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create(this, CancelInline));
                    builder.AddComponentParameter(47, "Class", "status-badge-inline");
                    builder.CloseComponent();

                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(48, "span");
                    builder.AddAttribute(49, "class", "ec-field-value-item");
                    builder.AddAttribute(50, CssScope);
                    builder.AddContent(51, rowValue);
                    builder.CloseElement();
                    builder.OpenElement(52, "span");
                    builder.AddAttribute(53, "class", "status-badge-inline");
                    builder.AddAttribute(54, CssScope);

                    builder.OpenComponent<OptionStateBadge>(55);
                    builder.AddComponentParameter(56, "AnchorId", anchorId);
                    builder.AddComponentParameter(57, "Source", item.Source);
                    builder.AddComponentParameter(58, "OptionName", OptionName);
                    builder.AddComponentParameter(59, "Value", rowValue);
                    builder.AddComponentParameter(60, "IsInteractive", IsEditMode);
                    builder.AddComponentParameter(61, "ShowEditableBadge", !isReadOnly);
                    builder.AddComponentParameter(62, "EditableAsButton", !isReadOnly);
                    // Read-only rows pass a default callback, so no edit can be started from their
                    // badge.
                    builder.AddComponentParameter(63, "OnEditableClickRequested", isReadOnly
                        ? default
                        : EventCallback.Factory.Create(this, () => BeginEdit(rowIndex, rowValue)));
                    builder.CloseComponent();

                    // The remove badge is shown only for editable rows. RemoveAt also checks
                    // IsReadOnly.
                    if (!isReadOnly)
                    {
                        builder.OpenComponent<StatusBadge>(64);
                        builder.AddComponentParameter(65, "Kind", StatusBadgeKind.ActionRevert);
                        builder.AddComponentParameter(66, "Text", "remove");
                        builder.AddComponentParameter(67, "Clickable", true);
                        builder.AddComponentParameter(68, "Title", "Remove this value");
                        builder.AddComponentParameter(69, "AriaLabel", "Remove");
                        builder.AddComponentParameter(70, "PreventBlurOnMouseDown", true);
                        builder.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create(this, () => RemoveAt(rowIndex)));
                        builder.AddComponentParameter(72, "Class", "status-badge-inline");
                        builder.CloseComponent();
                    }

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else if (!AllowAddManagedValue)
        {
            builder.AddMarkupContent(73, "<li class=\"ec-multi-list-row ec-multi-list-empty-hint\" b-c2sj244lgx><span class=\"text-muted\" b-c2sj244lgx>(none)</span></li>");
        }

        if (AllowAddManagedValue)
        {
            builder.OpenElement(74, "li");
            builder.AddAttribute(75, "class", "ec-multi-list-row ec-multi-list-add-item " + (_addingNew ? "ec-multi-list-row-with-controls" : ""));
            builder.AddAttribute(76, CssScope);
            builder.SetKey(AddItemKey);

            if (_addingNew)
            {
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "ec-multi-list-row-controls");
                builder.AddAttribute(79, CssScope);
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "ec-multi-list-input-group");
                builder.AddAttribute(82, CssScope);
                builder.OpenElement(83, "input");
                builder.AddAttribute(84, "class", "form-control form-control-sm ec-multi-list-input");
                builder.AddAttribute(85, "placeholder", DnsmasqOptionPlaceholders.Get(OptionName) ?? "Value");
                builder.AddAttribute(86, "value", BindConverter.FormatValue(_draftValue));
                builder.AddAttribute(87, "oninput", EventCallback.Factory.CreateBinder(this, value => _draftValue = value, _draftValue));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(88, CssScope);
                // Captures the add input so that OnAfterRenderAsync can focus it. The reference is
                // valid only after a render in which _addingNew was true.
                builder.AddElementReferenceCapture(89, element => _addNewInputRef = element);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(90, "\n");
                builder.OpenElement(91, "span");
                builder.AddAttribute(92, "class", "status-badge-inline");
                builder.AddAttribute(93, CssScope);

                builder.OpenComponent<StatusBadge>(94);
                builder.AddComponentParameter(95, "Kind", StatusBadgeKind.ActionOk);
                builder.AddComponentParameter(96, "Text", "add");
                builder.AddComponentParameter(97, "Clickable", true);
                builder.AddComponentParameter(98, "Title", "Add this value");
                builder.AddComponentParameter(99, "AriaLabel", "Add");
                builder.AddComponentParameter(100, "PreventBlurOnMouseDown", true);
                builder.AddComponentParameter(101, "OnClick", EventCallback.Factory.Create(this, SaveNew));
                builder.AddComponentParameter(102, "Class", "status-badge-inline");
                builder.CloseComponent();

                builder.AddMarkupContent(103, "\n");

                builder.OpenComponent<StatusBadge>(104);
                builder.AddComponentParameter(105, "Kind", StatusBadgeKind.ActionCancel);
                builder.AddComponentParameter(106, "Text", "cancel");
                builder.AddComponentParameter(107, "Clickable", true);
                builder.AddComponentParameter(108, "Title", "Discard");
                builder.AddComponentParameter(109, "AriaLabel", "Cancel");
                builder.AddComponentParameter(110, "PreventBlurOnMouseDown", true);
                builder.AddComponentParameter(111, "OnClick", EventCallback.Factory.Create(this, CancelInline));
                builder.AddComponentParameter(112, "Class", "status-badge-inline");
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<StatusBadge>(113);
                builder.AddComponentParameter(114, "Kind", StatusBadgeKind.Editable);
                builder.AddComponentParameter(115, "Text", "add item");
                builder.AddComponentParameter(116, "Clickable", true);
                builder.AddComponentParameter(117, "Title", "Add a new value");
                builder.AddComponentParameter(118, "AriaLabel", "Add item");
                builder.AddComponentParameter(119, "OnClick", EventCallback.Factory.Create(this, BeginAdd));
                builder.AddComponentParameter(120, "Class", "status-badge-inline ec-multi-list-add-btn");
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Runs on every parameter update from the parent, which throws away local changes to
        // _displayItems. A null SourceItems gives an empty list.
        _displayItems = (SourceItems ?? Array.Empty<ValueWithSource>()).ToList();

        // If there are no managed values, open the input row by default (so the add-form is the initial state).
        if (!_didAutoOpenAdd)
        {
            var managedCount = SourceItems?.Count ?? 0;
            if (managedCount == 0 && AllowAddManagedValue)
            {
                _didAutoOpenAdd = true;
                _addingNew = true;
                _shouldFocusAddInput = true;
            }
        }
    }

    /// <summary>
    /// firstRender is not checked. Focus depends only on the flags, so it also works when BeginAdd
    /// opens the row after the first render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_shouldFocusAddInput && _addingNew)
        {
            // The flag is cleared before the await, so each request tries to focus once, whether
            // or not the call succeeds.
            _shouldFocusAddInput = false;
            try
            {
                await _addNewInputRef.FocusAsync();
            }
            catch
            {
                // ignore focus errors (input may not be mounted yet)
            }
        }
    }

    /// <summary>
    /// Switches to editing one row. It closes the add row and loads the row's value as the draft,
    /// but it keeps any earlier validation message for deduplication.
    /// </summary>
    private void BeginEdit(int index, string current)
    {
        _addingNew = false;
        _editingIndex = index;
        _draftValue = current;
    }

    /// <summary>
    /// Opens the add row with an empty draft and closes any row being edited.
    /// </summary>
    private void BeginAdd()
    {
        _editingIndex = null;
        _addingNew = true;
        _draftValue = "";
        _shouldFocusAddInput = true;
    }
    /// <summary>
    /// Closing the input also forgets the last validation message, so the same error on the next
    /// attempt appears at once instead of being suppressed.
    /// </summary>
    private void CancelInline()
    {
        _editingIndex = null;
        _addingNew = false;
        _draftValue = "";
        _lastValidationErrorMessage = null;
    }

    private void ShowValidationError(string message)
    {
        var now = DateTime.UtcNow;
        if (string.Equals(_lastValidationErrorMessage, message, StringComparison.Ordinal) &&
            now - _lastValidationErrorUtc < ValidationToastDedupeWindow)
        {
            return;
        }

        _lastValidationErrorMessage = message;
        _lastValidationErrorUtc = now;
        NotificationService.ShowError(message);
    }

    /// <summary>
    /// The order of checks is range, then emptiness, then validator, then duplicates. Only when all
    /// pass are both the outgoing list and the display item changed, and then the input closes.
    /// </summary>
    private async Task SaveEdit(int index)
    {
        var current = _currentValues;
        var list = current.ToList();
        // Guards against an index that no longer exists, for example when the parent has shrunk
        // the list since the edit began.
        if (index < 0 || index >= list.Count) return;

        var raw = _draftValue ?? "";
        var normalized = Behavior?.Normalize(raw) ?? raw.Trim();
        if (normalized.Length == 0)
        {
            ShowValidationError("Value cannot be empty.");
            return;
        }

        // The validator sees the values before the change together with the row's index, so it can
        // leave out the row itself.
        var validationError = Validator?.ValidateItem(normalized, current, index);
        if (validationError is not null)
        {
            ShowValidationError(validationError);
            return;
        }

        // This applies only when a Behavior explicitly disallows duplicates. A null Behavior makes
        // the comparison false. With ["a","b"], editing index 0 to "b" is rejected, but editing
        // index 1 to "b" passes because its own position is skipped.
        if (Behavior?.AllowDuplicates == false &&
            list.Where((_, i) => i != index).Any(v => string.Equals(v, normalized, StringComparison.Ordinal)))
        {
            ShowValidationError("Duplicate values are not allowed.");
            return;
        }

        list[index] = normalized;
        // Uses a record copy so that the row keeps its original Source while taking the new value.
        _displayItems[index] = _displayItems[index] with { Value = normalized };
        await OnValuesChanged.InvokeAsync(list);
        CancelInline();
    }

    /// <summary>
    /// Follows the same checks as SaveEdit, but the value is appended. A null index passed to the
    /// validator marks the value as new.
    /// </summary>
    private async Task SaveNew()
    {
        var raw = _draftValue ?? "";
        var normalized = Behavior?.Normalize(raw) ?? raw.Trim();
        if (normalized.Length == 0)
        {
            ShowValidationError("Value cannot be empty.");
            return;
        }

        var current = _currentValues;
        var validationError = Validator?.ValidateItem(normalized, current, null);
        if (validationError is not null)
        {
            ShowValidationError(validationError);
            return;
        }

        // This is an ordinal, case-sensitive comparison, so "Host" and "host" count as different
        // values.
        if (Behavior?.AllowDuplicates == false && current.Contains(normalized, StringComparer.Ordinal))
        {
            ShowValidationError("Duplicate values are not allowed.");
            return;
        }

        var list = current.ToList();
        list.Add(normalized);
        // The new row gets a null Source, so it is treated as editable until the parent sends back
        // data that says otherwise.
        _displayItems.Add(new ValueWithSource(normalized, null));
        await OnValuesChanged.InvokeAsync(list);
        CancelInline();
    }

    private async Task RemoveAt(int index)
    {
        // Don't allow deleting values coming from read-only sources.
        if (index < 0 || index >= _displayItems.Count)
            return;
        var item = _displayItems[index];
        if (item?.Source?.IsReadOnly == true)
            return;

        // Removes the value from the outgoing list and from the display list at the same index, so
        // the two stay aligned.
        var list = _displayItems.Select(x => x.Value).ToList();
        if (index < 0 || index >= list.Count) return;
        list.RemoveAt(index);
        _displayItems.RemoveAt(index);
        // A row being edited below the removed one moves up with it.
        if (_editingIndex > index) _editingIndex--;
        await OnValuesChanged.InvokeAsync(list);
        // Forces a re-render after the parent callback. Any parameter update the callback sets off
        // then resets _displayItems again.
        StateHasChanged();
    }
}
