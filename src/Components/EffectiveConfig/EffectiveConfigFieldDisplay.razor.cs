/*
 * Renders one option row of the effective-config list and tracks an in-place edit of that option.
 * OnParametersSet resolves registry fragments, finds the session's pending change for the option
 * and derives the shown value. BuildRenderTree then picks a layout: custom single-value fragment,
 * custom multi-value fragment, default multi-value row, read-only row, or default editable row.
 * Edits collect in a draft through value-changed callbacks. The draft is committed through the
 * cascading UI context on blur, on confirm, or when the row stops being active without a confirm,
 * cancel or revert action recorded.
 */
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Rendering.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.EffectiveConfig;

/// <summary>
/// Renders one row of the effective-config options list: bold option name, readonly badge, and
/// inline edit.
/// </summary>
public class EffectiveConfigFieldDisplay : ComponentBase
{
    [Parameter]
    public EffectiveConfigFieldDescriptor Descriptor { get; set; } = null!;

    [Parameter]
    public bool IsEditMode { get; set; }

    [Parameter]
    public bool IsActive { get; set; }

    [Parameter]
    public string FieldKey { get; set; } = "";

    [CascadingParameter]
    public IEffectiveConfigEditSession? Session { get; set; }

    [Inject]
    private INotificationService NotificationService { get; set; } = null!;

    [Inject]
    private IEffectiveConfigRenderFragmentRegistry RenderFragmentRegistry { get; set; } = null!;

    /// <summary>
    /// Fragment registered for this section and option, built without a callback. When non-null it
    /// takes priority over every other layout, including the multi-value ones, and it makes
    /// IsDefaultSingleValueField false.
    /// </summary>
    private RenderFragment<EffectiveConfigFieldDescriptor>? _customFragment;
    /// <summary>
    /// Same registered fragment built with HandleValueChanged as its callback. It is only rendered
    /// while the row is editing, so editor changes land in the draft.
    /// </summary>
    private RenderFragment<EffectiveConfigFieldDescriptor>? _fragmentWithCallback;
    private string? _labelTooltip;
    private string? _optionHelpKey;
    /// <summary>
    /// Eight hex characters of a fresh GUID give each component instance its own anchor ids. The
    /// ids are set once and stay fixed for the instance's lifetime.
    /// </summary>
    private readonly string _anchorId = $"ec-help-{Guid.NewGuid().ToString("N")[..8]}";
    private readonly string _readonlyBadgeAnchorId = $"ec-readonly-{Guid.NewGuid().ToString("N")[..8]}";

    /// <summary>
    /// The pending change's NewValue when the session holds one for this option, otherwise the
    /// descriptor's base value. It is recomputed on every OnParametersSet.
    /// </summary>
    private object? _effectiveValue;
    private bool _hasPendingChange;

    /// <summary>
    /// Baseline captured when the row becomes active. If a pending change exists this is its
    /// OldValue, so commits compare against the original value rather than the previously pending
    /// one.
    /// </summary>
    private object? _valueAtActivation;
    private object? _draftValue;
    /// <summary>
    /// Separates "no edit yet" from a deliberate null draft, for example a cleared default field
    /// that was normalized to null.
    /// </summary>
    private bool _hasDraftValue;
    /// <summary>
    /// IsActive seen on the previous parameter pass, used to detect when the row becomes active or
    /// stops being active.
    /// </summary>
    private bool _wasActive;
    /// <summary>
    /// Records which button ended the edit, so the deactivation pass in OnParametersSet does not
    /// commit a second time.
    /// </summary>
    private enum ExitAction { None, Confirm, Cancel, Revert }
    private ExitAction _exitAction;

    /// <summary>
    /// Built only for multi-value descriptors, both in OnParametersSet and on every multi-value
    /// change.
    /// </summary>
    private EffectiveConfigMultiDisplayContext? _multiContext;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Custom single-value layout. Editing requires edit mode, an active row and an enabled
        // capability.
        var fragment = _customFragment;
        if (fragment is not null)
        {
            var tooltip = DnsmasqOptionTooltips.Get(Descriptor.OptionName);
            var isReadOnly = Descriptor.GetSource()?.IsReadOnly ?? false;
            var showEditableBadge = !isReadOnly && !Descriptor.IsCapabilityDisabled;
            var isEditing = IsEditMode && IsActive && !Descriptor.IsCapabilityDisabled;
            var editingFragment = isEditing ? _fragmentWithCallback : null;
            var value = _effectiveValue;

            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "ec-field " + (isEditing ? "ec-field-editing" : ""));
            builder.AddAttribute(2, "title", Descriptor.GetSource()?.GetReadOnlyTooltip());
            builder.OpenComponent<OptionHelpLabel>(3);
            builder.AddComponentParameter(4, "AnchorId", _anchorId);
            builder.AddComponentParameter(5, "HelpKey", _optionHelpKey);
            builder.AddComponentParameter(6, "OptionLabel", Descriptor.OptionName);
            builder.AddComponentParameter(7, "Title", tooltip ?? Descriptor.GetSource()?.GetReadOnlyTooltip());
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(labelBuilder =>
            {
                labelBuilder.OpenElement(9, "strong");
                labelBuilder.AddContent(10, Descriptor.OptionName);
                labelBuilder.AddContent(11, ":");
                labelBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(12, "\n        ");
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "ec-field-value");

            if (isEditing)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "ec-field-value-when-editing");
                // Stops click events inside the editor from reaching ancestor click handlers.
                builder.AddEventStopPropagationAttribute(17, "onclick", true);
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "ec-field-edit-wrapper");
                // Cascades true plus the blur callback to the custom editor. A descendant that
                // raises blur triggers OnBlur, which commits the draft.
                builder.OpenComponent<CascadingValue<bool>>(20);
                builder.AddComponentParameter(21, "Value", true);
                builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(outerBuilder =>
                {
                    outerBuilder.OpenComponent<CascadingValue<EventCallback<FocusEventArgs>>>(23);
                    outerBuilder.AddComponentParameter(24, "Value", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                    outerBuilder.AddComponentParameter(25, "ChildContent", (RenderFragment)(innerBuilder =>
                    {
                        innerBuilder.AddContent(26, (editingFragment ?? fragment)(Descriptor));
                    }));
                    outerBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(27, "\n                    ");
                builder.OpenComponent<OptionStateBadge>(28);
                builder.AddComponentParameter(29, "AnchorId", _readonlyBadgeAnchorId);
                builder.AddComponentParameter(30, "Source", Descriptor.GetSource());
                builder.AddComponentParameter(31, "OptionName", Descriptor.OptionName);
                builder.AddComponentParameter(32, "Value", value);
                builder.AddComponentParameter(33, "IsInteractive", IsEditMode);
                builder.AddComponentParameter(34, "ShowEditableBadge", showEditableBadge);
                builder.AddComponentParameter(35, "HasPendingChange", _hasPendingChange);
                builder.AddComponentParameter(36, "EditableAsButton", true);
                builder.AddComponentParameter(37, "FieldKey", FieldKey);
                builder.AddComponentParameter(38, "IsActiveEditor", isEditing);
                builder.AddComponentParameter(39, "IsCapabilityDisabled", Descriptor.IsCapabilityDisabled);
                builder.AddComponentParameter(40, "CapabilityDisabledReason", Descriptor.CapabilityDisabledReason);
                // AddEditRequestCallbacks uses three sequence numbers (41–43), which is why the
                // else branch starts at 44. Sequence numbers must stay fixed per source position
                // for Blazor's diffing.
                AddEditRequestCallbacks(builder, 41);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // Outside editing the plain fragment gets false cascaded and no callback, so it
                // only displays the value.
                builder.OpenComponent<CascadingValue<bool>>(44);
                builder.AddComponentParameter(45, "Value", false);
                builder.AddComponentParameter(46, "ChildContent", (RenderFragment)(innerBuilder =>
                {
                    innerBuilder.AddContent(47, fragment(Descriptor));
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(48, "\n                ");
                builder.OpenComponent<OptionStateBadge>(49);
                builder.AddComponentParameter(50, "AnchorId", _readonlyBadgeAnchorId);
                builder.AddComponentParameter(51, "Source", Descriptor.GetSource());
                builder.AddComponentParameter(52, "OptionName", Descriptor.OptionName);
                builder.AddComponentParameter(53, "Value", value);
                builder.AddComponentParameter(54, "IsInteractive", IsEditMode);
                builder.AddComponentParameter(55, "ShowEditableBadge", showEditableBadge);
                builder.AddComponentParameter(56, "HasPendingChange", _hasPendingChange);
                builder.AddComponentParameter(57, "EditableAsButton", true);
                builder.AddComponentParameter(58, "FieldKey", FieldKey);
                builder.AddComponentParameter(59, "IsActiveEditor", isEditing);
                builder.AddComponentParameter(60, "IsCapabilityDisabled", Descriptor.IsCapabilityDisabled);
                builder.AddComponentParameter(61, "CapabilityDisabledReason", Descriptor.CapabilityDisabledReason);
                AddEditRequestCallbacks(builder, 62);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // The multi-value fragment is rebuilt on every render with HandleMultiValueChanged as its
        // item-change callback.
        if (Descriptor.IsMultiValue)
        {
            var customMulti = RenderFragmentRegistry.BuildMultiFieldComponentFragment(
                Descriptor.SectionId, Descriptor.OptionName,
                EventCallback.Factory.Create<IReadOnlyList<string>>(this, HandleMultiValueChanged));

            // The custom layout needs both a registered fragment and a context. Otherwise the
            // default row is used, and nothing is rendered if the context is null.
            if (customMulti is not null && _multiContext is not null)
            {
                var isEditing = IsEditMode && IsActive && !Descriptor.IsCapabilityDisabled;
                var multiContext = _multiContext;

                builder.OpenElement(65, "li");
                builder.AddAttribute(66, "class", "ec-field ec-field--multi-value " + (isEditing ? "ec-field-editing" : ""));
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "ec-field-label-row");
                builder.OpenComponent<OptionHelpLabel>(69);
                builder.AddComponentParameter(70, "AnchorId", _anchorId);
                builder.AddComponentParameter(71, "HelpKey", _optionHelpKey);
                builder.AddComponentParameter(72, "OptionLabel", Descriptor.OptionName);
                builder.AddComponentParameter(73, "Title", _labelTooltip ?? Descriptor.GetSource()?.GetReadOnlyTooltip());
                builder.AddAttribute(74, "ChildContent", (RenderFragment)(labelBuilder =>
                {
                    labelBuilder.OpenElement(75, "strong");
                    labelBuilder.AddContent(76, Descriptor.OptionName);
                    labelBuilder.AddContent(77, ":");
                    labelBuilder.CloseElement();
                }));
                builder.CloseComponent();

                // The state badge is left out entirely when the capability is disabled.
                if (!Descriptor.IsCapabilityDisabled)
                {
                    builder.OpenComponent<OptionStateBadge>(78);
                    builder.AddComponentParameter(79, "AnchorId", _readonlyBadgeAnchorId);
                    // The row source is passed to the badge only while editing.
                    builder.AddComponentParameter(80, "Source", isEditing ? multiContext.RowSource : null);
                    builder.AddComponentParameter(81, "OptionName", Descriptor.OptionName);
                    builder.AddComponentParameter(82, "Value", multiContext.EffectiveItems);
                    builder.AddComponentParameter(83, "IsInteractive", IsEditMode);
                    builder.AddComponentParameter(84, "ShowEditableBadge", true);
                    builder.AddComponentParameter(85, "HasPendingChange", multiContext.HasPendingOrDraft);
                    builder.AddComponentParameter(86, "EditableAsButton", true);
                    builder.AddComponentParameter(87, "FieldKey", FieldKey);
                    builder.AddComponentParameter(88, "IsActiveEditor", isEditing);
                    builder.AddComponentParameter(89, "IsCapabilityDisabled", Descriptor.IsCapabilityDisabled);
                    builder.AddComponentParameter(90, "CapabilityDisabledReason", Descriptor.CapabilityDisabledReason);
                    AddEditRequestCallbacks(builder, 91);
                    builder.CloseComponent();
                }

                builder.CloseElement();
                builder.AddMarkupContent(94, "\n            ");
                // Wraps the custom fragment in two bool cascades, first isEditing and then
                // IsEditMode.
                builder.OpenComponent<CascadingValue<bool>>(95);
                builder.AddComponentParameter(96, "Value", isEditing);
                builder.AddComponentParameter(97, "ChildContent", (RenderFragment)(outerBuilder =>
                {
                    outerBuilder.OpenComponent<CascadingValue<bool>>(98);
                    outerBuilder.AddComponentParameter(99, "Value", IsEditMode);
                    outerBuilder.AddComponentParameter(100, "ChildContent", (RenderFragment)(innerBuilder =>
                    {
                        innerBuilder.AddContent(101, customMulti(multiContext));
                    }));
                    outerBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            if (_multiContext is not null)
            {
                builder.OpenComponent<EffectiveConfigMultiValueRow>(102);
                builder.AddComponentParameter(103, "Context", _multiContext);
                builder.AddComponentParameter(104, "LabelTooltip", _labelTooltip);
                builder.AddComponentParameter(105, "OptionHelpKey", _optionHelpKey);
                builder.AddComponentParameter(106, "OptionHelpAnchorId", _anchorId);
                builder.AddComponentParameter(107, "ReadonlyBadgeAnchorIdBase", _readonlyBadgeAnchorId);
                builder.AddComponentParameter(108, "ItemsChanged",
                    EventCallback.Factory.Create<IReadOnlyList<string>>(this, HandleMultiValueChanged));
                AddEditRequestCallbacks(builder, 109);
                builder.CloseComponent();
            }

            return;
        }

        // Display text examples: null gives "(not set)", an empty list gives "(none)", and
        // ["a","b"] gives "a, b". Any other value uses ToString.
        var rawValue = _effectiveValue;
        string? displayValue = rawValue is null
            ? "(not set)"
            : rawValue is IReadOnlyList<string> list
                ? (list.Count == 0 ? "(none)" : string.Join(", ", list))
                : rawValue.ToString();
        // The raw text given to the editor is an empty string when no value is set.
        var editValue = rawValue?.ToString() ?? "";
        var sourceIsReadOnly = Descriptor.GetSource()?.IsReadOnly ?? false;
        // Only in edit mode does a read-only source get the reduced row below, which has no edit
        // value, active flag or change callbacks. Outside edit mode read-only options use the
        // default row.
        var showReadOnlyRow = IsEditMode && sourceIsReadOnly;
        var isEditingSingle = IsEditMode && IsActive && !Descriptor.IsCapabilityDisabled;
        var showEditable = !Descriptor.IsCapabilityDisabled;

        if (showReadOnlyRow)
        {
            builder.OpenElement(112, "li");
            builder.AddAttribute(113, "class", "ec-field");
            builder.AddAttribute(114, "title", Descriptor.GetSource()?.GetReadOnlyTooltip());
            builder.OpenComponent<EffectiveConfigOptionItem>(115);
            builder.AddComponentParameter(116, "Label", Descriptor.OptionName);
            builder.AddComponentParameter(117, "DisplayValue", displayValue ?? "(not set)");
            builder.AddComponentParameter(118, "Source", Descriptor.GetSource());
            builder.AddComponentParameter(119, "LabelTooltip", _labelTooltip);
            builder.AddComponentParameter(120, "OptionHelpKey", _optionHelpKey);
            builder.AddComponentParameter(121, "OptionHelpAnchorId", _anchorId);
            builder.AddComponentParameter(122, "FieldKey", FieldKey);
            builder.AddComponentParameter(123, "ReadonlyBadgeAnchorId", _readonlyBadgeAnchorId);
            builder.AddComponentParameter(124, "RawValue", rawValue);
            builder.AddComponentParameter(125, "HasPendingChange", _hasPendingChange);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(126, "li");
        builder.AddAttribute(127, "class", "ec-field " + (isEditingSingle ? "ec-field-editing" : ""));
        builder.AddAttribute(128, "title", Descriptor.GetSource()?.GetReadOnlyTooltip());
        builder.OpenComponent<EffectiveConfigOptionItem>(129);
        builder.AddComponentParameter(130, "Label", Descriptor.OptionName);
        builder.AddComponentParameter(131, "DisplayValue", displayValue ?? "(not set)");
        builder.AddComponentParameter(132, "Source", Descriptor.GetSource());
        builder.AddComponentParameter(133, "LabelTooltip", _labelTooltip);
        builder.AddComponentParameter(134, "OptionHelpKey", _optionHelpKey);
        builder.AddComponentParameter(135, "OptionHelpAnchorId", _anchorId);
        builder.AddComponentParameter(136, "EditValue", editValue);
        builder.AddComponentParameter(137, "ShowEditableBadge", showEditable);
        builder.AddComponentParameter(138, "FieldKey", FieldKey);
        builder.AddComponentParameter(139, "IsActive", IsActive);
        builder.AddComponentParameter(140, "ReadonlyBadgeAnchorId", _readonlyBadgeAnchorId);
        builder.AddComponentParameter(141, "RawValue", rawValue);
        builder.AddComponentParameter(142, "HasPendingChange", _hasPendingChange);
        builder.AddComponentParameter(143, "IsCapabilityDisabled", Descriptor.IsCapabilityDisabled);
        builder.AddComponentParameter(144, "CapabilityDisabledReason", Descriptor.CapabilityDisabledReason);
        // Typing only updates the draft. The blur callback normalizes the final text and commits
        // it.
        builder.AddComponentParameter(145, "DisplayValueChanged",
            EventCallback.Factory.Create<string>(this, HandleDefaultValueChanged));
        builder.AddComponentParameter(146, "OnBlur",
            EventCallback.Factory.Create<string>(this, HandleDefaultBlur));
        AddEditRequestCallbacks(builder, 147);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Adds the confirm, cancel and revert callbacks at sequence, sequence+1 and sequence+2, so
    /// callers must reserve three consecutive numbers.
    /// </summary>
    private void AddEditRequestCallbacks(RenderTreeBuilder builder, int sequence)
    {
        builder.AddComponentParameter(sequence, "OnConfirmRequested", EventCallback.Factory.Create(this, HandleConfirmEdit));
        builder.AddComponentParameter(sequence + 1, "OnCancelRequested", EventCallback.Factory.Create(this, HandleCancelEdit));
        builder.AddComponentParameter(sequence + 2, "OnRevertRequested", EventCallback.Factory.Create(this, HandleRevertEdit));
    }

    /// <summary>
    /// Runs on every parameter update. Derived display state is refreshed first, then IsActive is
    /// compared with _wasActive to start or finish an edit.
    /// </summary>
    protected override void OnParametersSet()
    {
        _customFragment = RenderFragmentRegistry.BuildFieldComponentFragment(
            Descriptor.SectionId, Descriptor.OptionName);
        _fragmentWithCallback = RenderFragmentRegistry.BuildFieldComponentFragment(
            Descriptor.SectionId, Descriptor.OptionName,
            EventCallback.Factory.Create<object?>(this, HandleValueChanged));

        _labelTooltip = DnsmasqOptionTooltips.Get(Descriptor.OptionName);
        _optionHelpKey = Descriptor.OptionName;

        // Matches section and option names case-insensitively and takes the first matching pending
        // change. With no session the result is null.
        var pendingChange = Session?.Draft.PendingChanges
            .OfType<PendingOptionChange>()
            .FirstOrDefault(c =>
                string.Equals(c.SectionId, Descriptor.SectionId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(c.OptionName, Descriptor.OptionName, StringComparison.OrdinalIgnoreCase));

        // For multi-value options the base is the list of item values. It is an empty list when
        // GetItems returns null, so it is never null.
        var refreshedBase = Descriptor.IsMultiValue
            ? Descriptor.GetItems()?.Select(i => i.Value).ToList() ?? (object)new List<string>()
            : Descriptor.GetValue();

        _hasPendingChange = pendingChange is not null;
        _effectiveValue = pendingChange is not null ? pendingChange.NewValue : refreshedBase;

        if (Descriptor.IsMultiValue)
        {
            var items = Descriptor.GetItems();
            var draftList = _draftValue as IReadOnlyList<string>;
            // The previous draft list is passed in, so an unsaved multi-value edit survives
            // re-renders while the row is active.
            _multiContext = EffectiveConfigMultiDisplayContext.From(
                Descriptor,
                items,
                pendingChange?.NewValue as IReadOnlyList<string>,
                _hasPendingChange,
                draftList,
                IsEditMode,
                IsActive,
                FieldKey);
        }

        // The row just became active: capture the baseline and clear any stale draft. Returning
        // early skips the deactivation checks, and _wasActive is already set here.
        if (!_wasActive && IsActive)
        {
            _valueAtActivation = pendingChange is not null ? pendingChange.OldValue : refreshedBase;
            _hasDraftValue = false;
            _draftValue = null;
            _wasActive = true;
            return;
        }

        // The row lost activity without a button action, for example because another field was
        // activated. The commit is queued through InvokeAsync and not awaited.
        if (_wasActive && !IsActive && _exitAction == ExitAction.None)
            _ = InvokeAsync(CommitIfChangedAsync);

        // Reset so the next edit starts without a recorded exit action.
        if (_wasActive && !IsActive)
            _exitAction = ExitAction.None;

        _wasActive = IsActive;
    }

    /// <summary>
    /// Only stores the draft, with no re-render; the value is read at the next commit.
    /// </summary>
    private void HandleValueChanged(object? value)
    {
        _draftValue = value;
        _hasDraftValue = true;
    }

    /// <summary>
    /// Ignores blur once the row is no longer active, because the deactivation pass has already
    /// queued its own commit.
    /// </summary>
    private async Task OnBlur(FocusEventArgs args)
    {
        if (!IsActive)
            return;

        await CommitIfChangedAsync();
    }

    /// <summary>Commits changed value to draft (server-side). Does not exit edit mode.</summary>
    private async Task<bool> CommitIfChangedAsync()
    {
        // Uses the draft when one exists, otherwise the effective value, which may be a pending
        // NewValue that then differs from the OldValue baseline.
        var result = _hasDraftValue ? _draftValue : _effectiveValue;

        // For the default text field, blank input counts as unset, so clearing an unset option
        // compares equal to null.
        if (IsDefaultSingleValueField)
            result = NormalizeDefaultSingleCommitValue(result);

        // Unchanged against the baseline: drop the draft and, if a pending change exists, revert
        // it. Example: baseline "300", pending "600", user types "300", so the values are equal
        // and RevertFieldAsync removes the pending change. Returns true so confirm can proceed.
        if (ValuesEqual(_valueAtActivation, result))
        {
            _draftValue = null;
            _hasDraftValue = false;
            if (_hasPendingChange && Ui?.RevertFieldAsync is not null)
                await Ui.RevertFieldAsync(Descriptor.SectionId, Descriptor.OptionName);
            return true;
        }

        // On a validation error the draft is kept and false is returned. The callers then keep the
        // editor open: confirm returns early, and default blur reactivates the field.
        var validationError = Descriptor.Validate(result);
        if (validationError is not null)
        {
            NotificationService.ShowError(validationError);
            return false;
        }

        var source = Descriptor.GetSource();
        object? valueToCommit = result;
        // List values are deduplicated with ordinal comparison, keeping the first occurrence
        // order. Example: ["a","b","a"] becomes ["a","b"].
        if (result is IReadOnlyList<string> draftList)
            valueToCommit = draftList.Distinct(StringComparer.Ordinal).ToList();

        // The old value is the activation baseline. The file path comes from the descriptor's
        // source and is null when there is no source.
        var args = new EffectiveConfigEditCommittedArgs(
            Descriptor.SectionId,
            Descriptor.OptionName,
            _valueAtActivation,
            valueToCommit,
            source?.FilePath);

        // Without a UI context nothing is sent, but the draft is still cleared and true is
        // returned.
        if (Ui is not null)
            await Ui.CommitFieldAsync(args);

        _draftValue = null;
        _hasDraftValue = false;
        return true;
    }

    // ===== Default single-value helpers =====

    private bool IsDefaultSingleValueField => !Descriptor.IsMultiValue && _customFragment is null;

    /// <summary>
    /// Cascading UI context that performs commit, revert, activate and deactivate for the whole
    /// list. Every use is null-guarded.
    /// </summary>
    [CascadingParameter]
    private EffectiveConfigUiContext? Ui { get; set; }

    private void HandleDefaultValueChanged(string? value)
    {
        _draftValue = value;
        _hasDraftValue = true;
    }

    /// <summary>
    /// Uses the text passed with the blur event rather than the last DisplayValueChanged value. If
    /// the commit fails, the field is activated again so the user stays in the editor.
    /// </summary>
    private async Task HandleDefaultBlur(string? value)
    {
        if (!IsActive)
            return;

        _draftValue = NormalizeDefaultSingleCommitValue(value);
        _hasDraftValue = true;
        var committed = await CommitIfChangedAsync();
        if (!committed && Ui is not null)
            await Ui.ActivateFieldAsync(FieldKey);
    }

    /// <summary>
    /// Examples: "  " becomes null, while "abc" and non-string values are returned unchanged.
    /// </summary>
    private static object? NormalizeDefaultSingleCommitValue(object? value)
    {
        if (value is string s && string.IsNullOrWhiteSpace(s))
            return null;
        return value;
    }

    /// <summary>
    /// Copies the incoming list and rebuilds the multi-value context straight away with the current
    /// pending change. It then requests a re-render so the row shows the new draft.
    /// </summary>
    private void HandleMultiValueChanged(IReadOnlyList<string> values)
    {
        _draftValue = values.ToList();
        _hasDraftValue = true;
        if (Descriptor.IsMultiValue)
        {
            var pendingChange = Session?.Draft.PendingChanges
                .OfType<PendingOptionChange>()
                .FirstOrDefault(c =>
                    string.Equals(c.SectionId, Descriptor.SectionId, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(c.OptionName, Descriptor.OptionName, StringComparison.OrdinalIgnoreCase));
            _multiContext = EffectiveConfigMultiDisplayContext.From(
                Descriptor,
                Descriptor.GetItems(),
                pendingChange?.NewValue as IReadOnlyList<string>,
                pendingChange is not null,
                _draftValue as IReadOnlyList<string>,
                IsEditMode,
                IsActive,
                FieldKey);
        }

        StateHasChanged();
    }

    /// <summary>
    /// Commits first and stays in edit mode on failure. The exit action is set before deactivating
    /// so the resulting deactivation pass does not commit again.
    /// </summary>
    private async Task HandleConfirmEdit()
    {
        var committed = await CommitIfChangedAsync();
        if (!committed)
            return;
        _exitAction = ExitAction.Confirm;
        if (Ui is not null)
            await Ui.DeactivateFieldAsync();
    }

    /// <summary>
    /// Discards the draft without committing and leaves any existing pending change untouched.
    /// </summary>
    private async Task HandleCancelEdit()
    {
        _draftValue = null;
        _hasDraftValue = false;
        _exitAction = ExitAction.Cancel;
        if (Ui is not null)
            await Ui.DeactivateFieldAsync();
    }

    /// <summary>
    /// Removes the session's pending change directly on the draft rather than through the UI
    /// context, then deactivates without committing.
    /// </summary>
    private async Task HandleRevertEdit()
    {
        _draftValue = null;
        _hasDraftValue = false;
        Session?.Draft.RevertChange(Descriptor.SectionId, Descriptor.OptionName);
        _exitAction = ExitAction.Revert;
        if (Ui is not null)
            await Ui.DeactivateFieldAsync();
    }

    /// <summary>
    /// Returns the value only when it is an IReadOnlyList&lt;string&gt;, which includes
    /// List&lt;string&gt;; anything else gives null.
    /// </summary>
    private static IReadOnlyList<string>? AsStringList(object? value)
    {
        if (value is IReadOnlyList<string> list)
            return list;

        return null;
    }

    /// <summary>
    /// When either side is a string list, the values are compared as ordinal sequences, with a
    /// non-list or null side treated as empty. Examples: null vs [] is equal, and ["a","b"] vs
    /// ["b","a"] is not. Otherwise object.Equals is used, so "5" vs 5 is not equal.
    /// </summary>
    private static bool ValuesEqual(object? oldValue, object? newValue)
    {
        var oldStrings = AsStringList(oldValue);
        var newStrings = AsStringList(newValue);
        if (oldStrings is not null || newStrings is not null)
            return (oldStrings ?? Array.Empty<string>()).SequenceEqual(newStrings ?? Array.Empty<string>(), StringComparer.Ordinal);

        return Equals(oldValue, newValue);
    }
}
