/*
 * Renders the /hosts page, which lists hosts-file rows grouped by source file and lets the user
 * select, add, edit inline and remove entries of the managed hosts file. Edits do not write files
 * directly: each one clones the current managed entries, changes the copy and hands it to the
 * shared edit session draft, paired with the baseline loaded from the server. Load fetches status,
 * the baseline managed entries and the rows from every other hosts source. RebuildManagedOverlay
 * turns the current managed entries (draft first, otherwise baseline) into rows placed ahead of
 * the other sources. VisibleGroups caches the grouped projection, and Session.Changed triggers a
 * rebuild when the draft changes elsewhere. A JavaScript module drives the table scroll cue and
 * decides whether focus has left the row being edited.
 */
using System.Net;
using DnsmasqWebUI.Components.Shared;
using DnsmasqWebUI.Models.Hosts;
using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Hosts.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using DnsmasqWebUI.Extensions.Interop;
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.DnsmasqConfig;
using DnsmasqWebUI.Models.Config;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;

namespace DnsmasqWebUI.Components.Pages;

[Route("/hosts")]
public partial class Hosts : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Shown as an info notification by OnEffectiveNamesHelpClick.
    /// </summary>
    private const string EffectiveNamesHelpText =
        "Effective names list how dnsmasq resolves each row when expand-hosts is on: short hostnames (no dots) also get the configured domain suffix.";

    [Inject] private IOptions<ApplicationOptions> AppOptions { get; set; } = null!;
    [Inject] private INotificationService NotificationService { get; set; } = null!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private IHostsPageProjectionService HostsProjection { get; set; } = null!;
    /// <summary>
    /// Shared session that holds the draft and edit mode. CurrentManagedEntries reads from it, and
    /// every add, commit, discard and remove path writes to it through SetManagedHostsDraft.
    /// </summary>
    [Inject] private IEffectiveConfigEditSession Session { get; set; } = null!;
    [Inject] private IHostsClient HostsClient { get; set; } = null!;
    [Inject] private IStatusClient StatusClient { get; set; } = null!;

    private string AppTitle => AppOptions.Value.EffectiveTitle;
    /// <summary>
    /// Stays null until Load succeeds. Most actions do nothing while it is null or while it has no
    /// managed hosts file path.
    /// </summary>
    private DnsmasqServiceStatus? _status;
    /// <summary>
    /// Managed rows built from the current entries, followed by _restUnifiedRows. Every rebuild
    /// replaces it with a new list instance, which is what the VisibleGroups cache compares by
    /// reference.
    /// </summary>
    private IReadOnlyList<HostsPageRow> _unifiedRows = [];
    /// <summary>
    /// Rows from every non-managed source. Managed rows returned by the server are dropped on load
    /// because they are rebuilt locally from the entries.
    /// </summary>
    private List<HostsPageRow> _restUnifiedRows = [];
    /// <summary>
    /// Managed entries as last loaded from the server. Every SetManagedHostsDraft call receives a
    /// fresh clone of this list as its baseline.
    /// </summary>
    private List<HostEntry> _baselineManagedEntries = [];
    private string _search = "";
    /// <summary>
    /// Empty or whitespace means no file filter. NormalizeSourceFileFilterIfStale resets it to ""
    /// when it names a path that is no longer present.
    /// </summary>
    private string? _sourceFileFilter = "";
    /// <summary>
    /// Ids of selected rows, compared ordinally like every other row id in this class.
    /// PruneManagedSelectionToExistingEditableRows keeps it limited to editable rows.
    /// </summary>
    private readonly HashSet<string> _selectedManagedRowIds = new(StringComparer.Ordinal);
    private string? _error;

    // Inline managed row editor
    private string? _editingRowId;
    /// <summary>
    /// Editor buffers. Nothing is validated or written to the draft until a commit.
    /// </summary>
    private string _editAddress = "";
    private string _editNames = "";
    private string _editInlineComment = "";
    private ElementReference _editingRowRef;
    private ElementReference _editAddressInputRef;
    /// <summary>
    /// Null until the first-render import returns a module, and set back to null on dispose. When
    /// it is null, the focus-out handler treats every focus loss as leaving the row.
    /// </summary>
    private IJSObjectReference? _hostsTableScrollCueModule;
    private bool _showRemoveHostsModal;
    /// <summary>
    /// Snapshot of the selection count taken when the remove dialog opens.
    /// </summary>
    private int _removeModalSelectionCount;
    /// <summary>
    /// Start point for shift-click ranges. It is cleared when it drops out of the selection.
    /// </summary>
    private string? _selectionAnchorRowId;
    /// <summary>
    /// While true, the table key handler, the editor key handler and the focus-out handler all
    /// return early.
    /// </summary>
    private bool _showInvalidHostEditModal;
    /// <summary>
    /// One-shot flag. OnAfterRenderAsync consumes it to put focus back into the address input.
    /// </summary>
    private bool _refocusEditAfterRender;
    /// <summary>
    /// Field tooltips stay hidden until the user tries to finish an invalid edit. The flag is reset
    /// whenever an edit starts or ends.
    /// </summary>
    private bool _showHostFieldValidation;

    // Cache invalidation state for VisibleGroups
    private IReadOnlyList<HostsPageGroup>? _visibleGroupsCache;
    /// <summary>
    /// Cache keys for VisibleGroups. The cache itself starts null, so the first read always
    /// rebuilds whatever these keys hold.
    /// </summary>
    private object? _visibleGroupsCacheRowsRef;
    private string _visibleGroupsCacheSearch = "\0";
    private string _visibleGroupsCacheManagedPath = "\0";
    private string _visibleGroupsCacheSourcePathFilter = "\0";
    private GroupedSelectDropdown<string>? _hostsFileFilterDropdown;

    /// <summary>
    /// The draft's entries win when a managed hosts draft exists; otherwise the baseline is used.
    /// Callers clone this list before changing anything.
    /// </summary>
    private IReadOnlyList<HostEntry> CurrentManagedEntries =>
        Session.Draft.ManagedHostsDraft?.NewEntries ?? _baselineManagedEntries;

    /// <summary>
    /// Returns the cached groups only when _unifiedRows is the same instance and the search text,
    /// managed path and file filter all match the values stored at build time. Selection and editor
    /// changes do not affect grouping, so they never force a rebuild.
    /// </summary>
    private IReadOnlyList<HostsPageGroup> VisibleGroups
    {
        get
        {
            var managedPath = _status?.ManagedHostsFilePath ?? "";
            if (_visibleGroupsCache != null
                && ReferenceEquals(_visibleGroupsCacheRowsRef, _unifiedRows)
                && _visibleGroupsCacheSearch == _search
                && _visibleGroupsCacheManagedPath == managedPath
                && _visibleGroupsCacheSourcePathFilter == _sourceFileFilter)
                return _visibleGroupsCache;

            // The managed placeholder group is added after projection, so the cached result
            // already contains it.
            var groups = HostsProjection.BuildGroups(_unifiedRows, BuildQuery());
            _visibleGroupsCache = EnsureManagedHostsHeaderGroup(groups);
            _visibleGroupsCacheRowsRef = _unifiedRows;
            _visibleGroupsCacheSearch = _search;
            _visibleGroupsCacheManagedPath = managedPath;
            _visibleGroupsCacheSourcePathFilter = _sourceFileFilter;
            return _visibleGroupsCache;
        }
    }

    /// <summary>
    /// Sums the rows across visible groups. Each read goes through the VisibleGroups cache.
    /// </summary>
    private int TotalVisibleDataRows => VisibleGroups.Sum(g => g.Rows.Count);

    private bool IsInlineEditing => !string.IsNullOrEmpty(_editingRowId);
    private int ManagedSelectionCount => _selectedManagedRowIds.Count;

    /// <summary>
    /// Pending <c>domain=</c> draft, if any; otherwise the values from the loaded status.
    /// </summary>
    private IReadOnlyList<string> GetEffectiveDomainValuesForPreview()
    {
        // Takes the first pending change for the "domain" option, matched case-insensitively by
        // name. Its value is used only if it is an IReadOnlyList<string>; otherwise the loaded
        // status values are used, and then an empty array. This lets an unsaved domain change show
        // up in the effective names preview.
        var pending = Session.Draft.PendingChanges.OfType<PendingOptionChange>()
            .FirstOrDefault(c => string.Equals(c.OptionName, "domain", StringComparison.OrdinalIgnoreCase));
        return pending?.NewValue as IReadOnlyList<string>
               ?? _status?.EffectiveConfig?.DomainValues
               ?? Array.Empty<string>();
    }

    private string EditButtonTitle =>
        ManagedSelectionCount == 0 ? "Select a row to edit."
        : ManagedSelectionCount > 1 ? "Select exactly one row to edit."
        : "Edit selected row (or press Enter when the table area is focused)";

    private bool _editingRowIsNew =>
        !string.IsNullOrEmpty(_editingRowId) && _editingRowId.StartsWith("new:", StringComparison.Ordinal);

    /// <summary>
    /// Validation messages for the inline row editor, based on the trimmed values.
    /// Empty list means the entry can be committed.
    /// </summary>
    private IReadOnlyList<string> CurrentEditValidationErrors
    {
        get
        {
            if (string.IsNullOrEmpty(_editingRowId))
                return Array.Empty<string>();

            // Validates the trimmed address and the parsed name list. The inline comment is not
            // checked here because the commit step sanitizes it.
            return HostsEntryEditValidator.GetErrors(_editAddress.Trim(), ParseNamesList(_editNames));
        }
    }

    private bool IsCurrentEditValid => CurrentEditValidationErrors.Count == 0;

    /// <summary>Address-field messages only (for <c>title</c> / <c>aria-invalid</c>).</summary>
    private IReadOnlyList<string> CurrentAddressFieldErrors =>
        string.IsNullOrEmpty(_editingRowId)
            ? Array.Empty<string>()
            : HostsEntryEditValidator.GetAddressFieldErrors(_editAddress.Trim());

    /// <summary>Hostname-field messages only (for <c>title</c> / <c>aria-invalid</c>).</summary>
    private IReadOnlyList<string> CurrentHostnameFieldErrors =>
        string.IsNullOrEmpty(_editingRowId)
            ? Array.Empty<string>()
            : HostsEntryEditValidator.GetHostnameFieldErrors(ParseNamesList(_editNames));

    /// <summary>
    /// Both tooltips stay null until RevealHostFieldValidation runs, even when the fields are
    /// invalid.
    /// </summary>
    private string? HostEditAddressTooltip =>
        _showHostFieldValidation ? JoinHostFieldTooltip(CurrentAddressFieldErrors) : null;

    private string? HostEditNamesTooltip =>
        _showHostFieldValidation ? JoinHostFieldTooltip(CurrentHostnameFieldErrors) : null;

    private static string? JoinHostFieldTooltip(IReadOnlyList<string> errors) =>
        errors.Count == 0 ? null : string.Join(" · ", errors);

    /// <summary>
    /// Places an empty placeholder group for the managed file at the front when no managed group
    /// survived projection, for example when a search hides every managed row. It is skipped when
    /// the file filter points at a different file: with the filter set to /etc/hosts and a
    /// different managed path, no placeholder is added.
    /// </summary>
    private IReadOnlyList<HostsPageGroup> EnsureManagedHostsHeaderGroup(IReadOnlyList<HostsPageGroup> groups)
    {
        if (_status is null || string.IsNullOrWhiteSpace(_status.ManagedHostsFilePath))
            return groups;

        var path = _status.ManagedHostsFilePath;
        if (groups.Any(g => g.SourceKind == HostsRowSourceKind.Managed))
            return groups;

        if (!string.IsNullOrWhiteSpace(_sourceFileFilter) &&
            !string.Equals(_sourceFileFilter.Trim(), path, StringComparison.OrdinalIgnoreCase))
            return groups;
        
        var managedGroup = new HostsPageGroup(
            Key: $"{HostsRowSourceKind.Managed}:{path}",
            Title: "Managed hosts",
            Subtitle: path,
            SourceKind: HostsRowSourceKind.Managed,
            IsActive: true,
            IsSourceEditable: true,
            UnavailableReason: null,
            SortOrder: 0,
            Rows: Array.Empty<HostsPageRow>(),
            IsEmptyPlaceholder: true);
    
        return new[] { managedGroup }.Concat(groups).ToList();
    }

    private HostsPageQueryState BuildQuery()
    {
        // Grouping, sort and visibility are fixed. Only the search text and the trimmed file
        // filter vary between queries.
        return new HostsPageQueryState(
            Search: _search,
            Grouping: HostsGroupingMode.Source,
            Sort: HostsSortMode.LineNumber,
            HideReadOnly: false,
            Kind: null,
            SourcePathFilter: string.IsNullOrWhiteSpace(_sourceFileFilter) ? null : _sourceFileFilter.Trim());
    }

    /// <summary>
    /// A new builder is created on every read, from the current rows and managed path.
    /// </summary>
    private IGroupedSelectBuilder<string> HostsFileFilterBuilder =>
        new HostsFileFilterBuilder(_unifiedRows, _status?.ManagedHostsFilePath);

    /// <summary>
    /// Escape closes the file filter dropdown. A re-render is requested only when a menu was
    /// actually closed.
    /// </summary>
    private async Task OnHostsToolbarKeyDown(KeyboardEventArgs e)
    {
        if (e.Key != "Escape")
            return;
        if (_hostsFileFilterDropdown?.CloseMenu() == true)
            await InvokeAsync(StateHasChanged);
    }

    private void OnSourceFileFilterChangedAfterBind()
    {
        InvalidateVisibleGroupsCache();
        StateHasChanged();
    }

    /// <summary>
    /// Clears the filter when its trimmed value matches no row's source path and is not the managed
    /// path, comparing case-insensitively. This stops the page from showing nothing after a reload
    /// removes the filtered file.
    /// </summary>
    private void NormalizeSourceFileFilterIfStale()
    {
        if (string.IsNullOrWhiteSpace(_sourceFileFilter))
            return;

        var f = _sourceFileFilter.Trim();
        var inRows = _unifiedRows.Any(r =>
            string.Equals(r.SourcePath, f, StringComparison.OrdinalIgnoreCase));
        var managed = _status?.ManagedHostsFilePath?.Trim();
        var onManaged = !string.IsNullOrEmpty(managed) &&
                        string.Equals(managed, f, StringComparison.OrdinalIgnoreCase);
        if (!inRows && !onManaged)
        {
            _sourceFileFilter = "";
            InvalidateVisibleGroupsCache();
        }
    }

    private void InvalidateVisibleGroupsCache()
    {
        _visibleGroupsCache = null;
    }

    private static bool IsManagedEditableGroup(HostsPageGroup group) =>
        group.SourceKind == HostsRowSourceKind.Managed && group.IsSourceEditable;

    /// <summary>
    /// Drops selected ids that no longer belong to an editable row in _unifiedRows, and drops the
    /// anchor if it is no longer selected. This runs after every overlay rebuild and every commit.
    /// </summary>
    private void PruneManagedSelectionToExistingEditableRows()
    {
        if (_selectedManagedRowIds.Count == 0)
            return;
        var editableIds = new HashSet<string>(
            _unifiedRows.Where(r => r.IsEditable).Select(r => r.Id),
            StringComparer.Ordinal);
        _selectedManagedRowIds.RemoveWhere(id => !editableIds.Contains(id));
        if (!string.IsNullOrEmpty(_selectionAnchorRowId) && !_selectedManagedRowIds.Contains(_selectionAnchorRowId))
            _selectionAnchorRowId = null;
    }

    private void OnEffectiveNamesHelpClick()
    {
        NotificationService.ShowInfo(EffectiveNamesHelpText);
    }

    /// <summary>
    /// Builds the CSS class list, for example "hosts-row hosts-row--editable hosts-row--selected"
    /// for a selected managed row.
    /// </summary>
    private string RowClass(HostsPageRow row)
    {
        var cls = new List<string> { "hosts-row" };
        if (row.IsEditable)
            cls.Add("hosts-row--editable");
        if (!row.IsActive)
            cls.Add("hosts-row--inactive");
        if (IsManagedRowSelected(row))
            cls.Add("hosts-row--selected");
        return string.Join(" ", cls);
    }

    /// <summary>
    /// Only editable rows can count as selected, whatever ids the set holds.
    /// </summary>
    private bool IsManagedRowSelected(HostsPageRow row) =>
        row.IsEditable && _selectedManagedRowIds.Contains(row.Id);

    private string RowTitle(HostsPageRow row)
    {
        if (!row.IsEditable)
            return string.Empty;
        return "Click to select only this row, or click again to deselect. Shift+click selects a range in display order. Double-click to edit. Ctrl or ⌘+click toggles rows. Focus the table (Tab to the scroll area) and press Enter to edit the single selected row, or Delete to remove the selection (with confirmation). Header Remove also asks for confirmation.";
    }

    private const string ManagedAddSlotEmptyAction = "Click to add a host.";

    private string ManagedAddSlotEmptyLead =>
        string.IsNullOrWhiteSpace(_search)
            ? "No entries. "
            : "No matching entries. ";

    private static string ManagedAddSlotRowClass(bool afterDataRows) =>
        afterDataRows
            ? "hosts-row hosts-row--add-slot hosts-row--add-slot--after-rows"
            : "hosts-row hosts-row--add-slot";

    private string EmptyGroupMessage
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(_search))
                return "No matching entries.";
            return "No entries.";
        }
    }

    private bool IsEditingRow(HostsPageRow row) =>
        !string.IsNullOrEmpty(_editingRowId) &&
        string.Equals(_editingRowId, row.Id, StringComparison.Ordinal);

    /// <summary>
    /// Selection model for plain clicks: clicking a selected row removes only that row, and
    /// clicking an unselected row selects it alone. Example: with {A,B,C} selected, clicking B
    /// leaves {A,C} and no anchor; the anchor is kept only when exactly one row remains. Clicks do
    /// nothing while an inline edit is open.
    /// </summary>
    private void OnManagedRowClick(HostsPageRow row, MouseEventArgs e)
    {
        DeactivateEffectiveConfigFieldIfActive();
        if (!row.IsEditable || IsInlineEditing)
            return;
        // Second mouse-down of a native double-click: do not apply single-row selection logic again.
        if (e.Detail > 1)
            return;

        if (e.ShiftKey)
        {
            ApplyShiftManagedSelection(row);
            StateHasChanged();
            return;
        }

        // HashSet.Add returns false when the id is already present, so the row is removed in that
        // case. The anchor moves to the clicked row even when it was just deselected.
        if (e.CtrlKey || e.MetaKey)
        {
            if (!_selectedManagedRowIds.Add(row.Id))
                _selectedManagedRowIds.Remove(row.Id);
            _selectionAnchorRowId = row.Id;
            StateHasChanged();
            return;
        }

        if (_selectedManagedRowIds.Contains(row.Id))
        {
            _selectedManagedRowIds.Remove(row.Id);
            _selectionAnchorRowId = _selectedManagedRowIds.Count == 1
                ? _selectedManagedRowIds.First()
                : null;
        }
        else
        {
            _selectedManagedRowIds.Clear();
            _selectedManagedRowIds.Add(row.Id);
            _selectionAnchorRowId = row.Id;
        }

        StateHasChanged();
    }

    /// <summary>
    /// Ids of editable managed rows in display order, taken from the visible groups. Rows hidden by
    /// search or filter are therefore never part of a shift range.
    /// </summary>
    private List<string> GetManagedEditableRowOrder()
    {
        var order = new List<string>();
        foreach (var group in VisibleGroups)
        {
            if (!IsManagedEditableGroup(group))
                continue;
            foreach (var row in group.Rows)
            {
                if (row.IsEditable)
                    order.Add(row.Id);
            }
        }

        return order;
    }

    /// <summary>
    /// Selects every row between the anchor and the clicked row, inclusive, and leaves the anchor
    /// where it is. Example: with order [a,b,c,d], anchor b and a click on d, the selection becomes
    /// {b,c,d}; a later shift-click on a gives {a,b}. A missing or hidden anchor turns the click
    /// into a single selection that sets a new anchor.
    /// </summary>
    private void ApplyShiftManagedSelection(HostsPageRow row)
    {
        var order = GetManagedEditableRowOrder();
        var clickIdx = order.IndexOf(row.Id);
        if (clickIdx < 0)
            return;
        if (string.IsNullOrEmpty(_selectionAnchorRowId))
        {
            _selectedManagedRowIds.Clear();
            _selectedManagedRowIds.Add(row.Id);
            _selectionAnchorRowId = row.Id;
            return;
        }

        var anchorIdx = order.IndexOf(_selectionAnchorRowId);
        if (anchorIdx < 0)
        {
            _selectedManagedRowIds.Clear();
            _selectedManagedRowIds.Add(row.Id);
            _selectionAnchorRowId = row.Id;
            return;
        }

        var lo = Math.Min(anchorIdx, clickIdx);
        var hi = Math.Max(anchorIdx, clickIdx);
        _selectedManagedRowIds.Clear();
        for (var i = lo; i <= hi; i++)
            _selectedManagedRowIds.Add(order[i]);
    }

    private async Task OnManagedRowDoubleClickAsync(HostsPageRow row)
    {
        DeactivateEffectiveConfigFieldIfActive();
        if (!row.IsEditable || IsInlineEditing)
            return;
        await BeginEditingManagedRowAsync(row);
    }

    private void OnManagedAddSlotClick()
    {
        DeactivateEffectiveConfigFieldIfActive();
        if (IsInlineEditing)
            return;
        AddManagedHost();
    }

    private async Task OnManagedHeaderSaveAsync()
    {
        await TryFinishHostEditFromKeyboardAsync();
    }

    private async Task OnManagedHeaderCancelAsync()
    {
        await DiscardCurrentEditAsync();
    }

    /// <summary>
    /// Acts only when exactly one row is selected and no edit is open. The row is looked up again
    /// in _unifiedRows so a stale id does nothing.
    /// </summary>
    private async Task OnManagedHeaderEditAsync()
    {
        DeactivateEffectiveConfigFieldIfActive();
        if (_status is null || ManagedSelectionCount != 1 || IsInlineEditing)
            return;
        var id = _selectedManagedRowIds.First();
        var row = _unifiedRows.FirstOrDefault(r => r.IsEditable && string.Equals(r.Id, id, StringComparison.Ordinal));
        if (row is null)
            return;
        await BeginEditingManagedRowAsync(row);
    }

    private Task OnManagedHeaderRemoveClickAsync()
    {
        DeactivateEffectiveConfigFieldIfActive();
        return OpenRemoveHostsModalAsync();
    }

    /// <summary>
    /// Needs a managed file, no open edit and at least one selected row. The count is captured here
    /// for the dialog.
    /// </summary>
    private Task OpenRemoveHostsModalAsync()
    {
        if (_status is null || string.IsNullOrWhiteSpace(_status.ManagedHostsFilePath) || IsInlineEditing
            || ManagedSelectionCount == 0)
            return Task.CompletedTask;
        _removeModalSelectionCount = ManagedSelectionCount;
        _showRemoveHostsModal = true;
        StateHasChanged();
        return Task.CompletedTask;
    }

    private void CancelRemoveHostsModal()
    {
        _showRemoveHostsModal = false;
    }

    /// <summary>
    /// The dialog is closed before removal so it does not stay open while the draft updates.
    /// </summary>
    private async Task ConfirmRemoveHostsAsync()
    {
        _showRemoveHostsModal = false;
        await ExecuteManagedRemoveAsync();
    }

    /// <summary>
    /// Removes every cloned entry whose row id is selected. The id is Id, or "managed:{LineNumber}"
    /// when Id is empty, the same rule RebuildManagedOverlay uses to build rows. When nothing
    /// matches, edit mode and the draft are left untouched. Remaining entries keep their line
    /// numbers.
    /// </summary>
    private async Task ExecuteManagedRemoveAsync()
    {
        if (_status is null || string.IsNullOrWhiteSpace(_status.ManagedHostsFilePath) || IsInlineEditing)
            return;
        if (_selectedManagedRowIds.Count == 0)
            return;
        var newEntries = CloneEntries(CurrentManagedEntries).ToList();
        var removed = newEntries.RemoveAll(e =>
        {
            var rowId = string.IsNullOrEmpty(e.Id) ? $"managed:{e.LineNumber}" : e.Id;
            return _selectedManagedRowIds.Contains(rowId);
        });
        if (removed == 0)
            return;
        if (!Session.Ui.IsEditMode)
            Session.Ui.EnterEditMode();
        Session.Draft.SetManagedHostsDraft(
            CloneEntries(_baselineManagedEntries),
            newEntries,
            _status.ManagedHostsFilePath);
        RebuildManagedOverlay();
        InvalidateVisibleGroupsCache();
        _selectedManagedRowIds.Clear();
        _selectionAnchorRowId = null;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Nothing happens while either dialog is open. Escape closes the filter dropdown before
    /// anything else. While an edit is open only Escape is handled. Otherwise Delete opens the
    /// remove dialog and Enter edits the single selected row.
    /// </summary>
    private async Task OnHostsTableRegionKeyDown(KeyboardEventArgs e)
    {
        if (_showRemoveHostsModal || _showInvalidHostEditModal)
            return;
        if (e.Key == "Escape" && _hostsFileFilterDropdown?.CloseMenu() == true)
        {
            await InvokeAsync(StateHasChanged);
            return;
        }
        if (IsInlineEditing)
        {
            if (e.Key == "Escape")
                await OnEscapeFromInlineEditAsync();
            return;
        }
        if (e.Key == "Delete")
        {
            if (ManagedSelectionCount == 0)
                return;
            DeactivateEffectiveConfigFieldIfActive();
            await OpenRemoveHostsModalAsync();
            return;
        }
        if (e.Key == "Enter")
        {
            DeactivateEffectiveConfigFieldIfActive();
            await OnManagedHeaderEditAsync();
        }
    }

    /// <summary>
    /// If another row is being edited, a valid edit is committed first. An invalid one shows the
    /// dialog and the new edit does not start. Clicking the row already being edited does nothing.
    /// Names are joined with ", " so ParseNamesList splits them back into the same list.
    /// </summary>
    private async Task BeginEditingManagedRowAsync(HostsPageRow row)
    {
        DeactivateEffectiveConfigFieldIfActive();
        if (!row.IsEditable || _status is null)
            return;

        if (!string.IsNullOrEmpty(_editingRowId))
        {
            if (string.Equals(_editingRowId, row.Id, StringComparison.Ordinal))
                return;
            if (!IsCurrentEditValid)
            {
                RevealHostFieldValidation();
                _showInvalidHostEditModal = true;
                await InvokeAsync(StateHasChanged);
                return;
            }
            await CommitAndEndInlineEditAsync();
        }

        if (!Session.Ui.IsEditMode)
            Session.Ui.EnterEditMode();

        // Returns here if the entry is gone, although edit mode has already been entered.
        var entry = FindManagedEntry(row);
        if (entry is null)
            return;

        _showHostFieldValidation = false;
        _editingRowId = row.Id;
        _editAddress = entry.Address;
        _editNames = string.Join(", ", entry.Names);
        _editInlineComment = entry.InlineComment ?? "";
        // Opening the editor collapses the selection to the edited row and makes it the anchor.
        _selectedManagedRowIds.Clear();
        _selectedManagedRowIds.Add(row.Id);
        _selectionAnchorRowId = row.Id;
        await InvokeAsync(StateHasChanged);
    }

    private void AddManagedHost()
    {
        DeactivateEffectiveConfigFieldIfActive();
        if (_status is null || string.IsNullOrWhiteSpace(_status.ManagedHostsFilePath) || IsInlineEditing)
            return;
        if (!Session.Ui.IsEditMode)
            Session.Ui.EnterEditMode();

        var newEntries = CloneEntries(CurrentManagedEntries).ToList();
        var nextLine = newEntries.Count == 0 ? 1 : newEntries.Max(e => e.LineNumber) + 1;
        var newId = "new:" + Guid.NewGuid().ToString("N");
        newEntries.Add(new HostEntry
        {
            LineNumber = nextLine,
            Id = newId,
            Address = "",
            Names = new List<string>(),
            IsComment = false,
            IsPassthrough = false
        });

        Session.Draft.SetManagedHostsDraft(
            CloneEntries(_baselineManagedEntries),
            newEntries,
            _status.ManagedHostsFilePath);
        RebuildManagedOverlay();
        InvalidateVisibleGroupsCache();
        _showHostFieldValidation = false;
        _editingRowId = newId;
        _editAddress = "";
        _editNames = "";
        _editInlineComment = "";
        _selectedManagedRowIds.Clear();
        _selectedManagedRowIds.Add(newId);
        StateHasChanged();
    }

    /// <summary>
    /// Clears only the editor state. The draft is not changed.
    /// </summary>
    private void CancelEdit()
    {
        _editingRowId = null;
        _editAddress = "";
        _editNames = "";
        _editInlineComment = "";
        _showHostFieldValidation = false;
    }

    private void RevealHostFieldValidation() => _showHostFieldValidation = true;

    /// <summary>
    /// True when all three fields are empty or whitespace. Escape and focus-out discard a blank
    /// edit instead of validating it, so a fresh row left untouched simply disappears.
    /// </summary>
    private bool IsCurrentEditBlank =>
        string.IsNullOrWhiteSpace(_editAddress)
        && ParseNamesList(_editNames).Count == 0
        && string.IsNullOrWhiteSpace(_editInlineComment);

    /// <summary>Stops Effective configuration field key handling when the user edits managed hosts rows.</summary>
    private void DeactivateEffectiveConfigFieldIfActive()
    {
        if (Session.Ui.ActiveFieldKey is not null)
            Session.Ui.DeactivateField();
    }

    /// <summary>
    /// Closes the dialog and asks the next render to focus the address input, so the user can
    /// correct the entry.
    /// </summary>
    private void OnInvalidEditContinue()
    {
        _showInvalidHostEditModal = false;
        _refocusEditAfterRender = true;
        StateHasChanged();
    }

    private async Task OnInvalidEditDiscardAsync()
    {
        _showInvalidHostEditModal = false;
        await DiscardCurrentEditAsync();
    }

    /// <summary>
    /// Enter tries to commit. Escape follows the same rules as Escape in the table.
    /// </summary>
    private async Task OnEditFieldKeyDown(KeyboardEventArgs e)
    {
        if (_showInvalidHostEditModal || string.IsNullOrEmpty(_editingRowId))
            return;
        if (e.Key == "Enter")
        {
            await TryFinishHostEditFromKeyboardAsync();
            return;
        }
        if (e.Key != "Escape")
            return;
        await OnEscapeFromInlineEditAsync();
    }

    /// <summary>
    /// Escape is not a pure cancel: a blank edit is discarded, a valid edit is committed, and an
    /// invalid edit shows the dialog.
    /// </summary>
    private async Task OnEscapeFromInlineEditAsync()
    {
        if (_showInvalidHostEditModal || string.IsNullOrEmpty(_editingRowId))
            return;
        if (IsCurrentEditBlank)
        {
            await DiscardCurrentEditAsync();
            return;
        }
        if (IsCurrentEditValid)
        {
            await CommitAndEndInlineEditAsync();
            return;
        }
        RevealHostFieldValidation();
        _showInvalidHostEditModal = true;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Unlike Escape there is no blank shortcut here, so pressing Enter on an untouched new row
    /// shows the invalid-entry dialog.
    /// </summary>
    private async Task TryFinishHostEditFromKeyboardAsync()
    {
        if (string.IsNullOrEmpty(_editingRowId))
            return;
        if (IsCurrentEditValid)
        {
            await CommitAndEndInlineEditAsync();
            return;
        }
        RevealHostFieldValidation();
        _showInvalidHostEditModal = true;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Ends the edit when focus leaves the editing row, using the same blank, valid and invalid
    /// rules as Escape.
    /// </summary>
    private async Task OnEditingRowFocusOut(FocusEventArgs _)
    {
        if (_showInvalidHostEditModal || string.IsNullOrEmpty(_editingRowId))
            return;
        // Let focus settle (e.g. click lands on another in-row control).
        await Task.Delay(10);
        // Checked again after the delay because the dialog or another handler may have closed the
        // edit in the meantime.
        if (_showInvalidHostEditModal || string.IsNullOrEmpty(_editingRowId))
            return;
        bool focusOutside = true;
        if (_hostsTableScrollCueModule is not null)
        {
            try
            {
                // A recent interaction with the scroll cue keeps the edit open. A failed
                // JavaScript call also returns and leaves the edit open.
                if (await _hostsTableScrollCueModule.InvokeAsync<bool>("wasRecentCueInteraction"))
                    return;
                focusOutside = await _hostsTableScrollCueModule.InvokeAsync<bool>(
                    "isFocusOutsideElement", _editingRowRef);
            }
            catch (Exception ex) when (ex is JSDisconnectedException or JSException or ObjectDisposedException or TaskCanceledException)
            {
                return;
            }
        }

        if (focusOutside)
        {
            if (IsCurrentEditBlank)
            {
                await DiscardCurrentEditAsync();
                return;
            }
            if (IsCurrentEditValid)
                await CommitAndEndInlineEditAsync();
            else
            {
                RevealHostFieldValidation();
                _showInvalidHostEditModal = true;
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    /// <summary>
    /// Works on a clone, finds the edited entry and writes the trimmed address, the parsed names
    /// and the sanitized inline comment before replacing the draft. If the entry has vanished, only
    /// the editor is closed. If validation fails here, the method returns with the editor still
    /// open and no dialog.
    /// </summary>
    private async Task CommitAndEndInlineEditAsync()
    {
        if (string.IsNullOrEmpty(_editingRowId) || _status is null || string.IsNullOrWhiteSpace(_status.ManagedHostsFilePath))
            return;
        var newEntries = CloneEntries(CurrentManagedEntries).ToList();
        var entry = newEntries.FirstOrDefault(MatchesEditingId);
        if (entry is null)
        {
            CancelEdit();
            return;
        }

        var addr = _editAddress.Trim();
        var names = ParseNamesList(_editNames);
        if (!HostsEntryEditValidator.IsValid(addr, names))
            return;

        entry.Address = addr;
        entry.Names = names;
        entry.InlineComment = HostsFileLineParser.SanitizeInlineComment(_editInlineComment);
        Session.Draft.SetManagedHostsDraft(
            CloneEntries(_baselineManagedEntries),
            newEntries,
            _status.ManagedHostsFilePath);
        RebuildManagedOverlay();
        InvalidateVisibleGroupsCache();
        CancelEdit();
        PruneManagedSelectionToExistingEditableRows();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A "new:" row is removed from the draft. Changes to an existing row are simply dropped, since
    /// they were never written to the draft. Afterwards the selection holds the edited row for
    /// existing rows and is empty for new ones.
    /// </summary>
    private async Task DiscardCurrentEditAsync()
    {
        // Without a managed file only the editor state is cleared.
        if (string.IsNullOrEmpty(_editingRowId) || _status is null || string.IsNullOrWhiteSpace(_status.ManagedHostsFilePath))
        {
            CancelEdit();
            await InvokeAsync(StateHasChanged);
            return;
        }

        var newEntries = CloneEntries(CurrentManagedEntries).ToList();
        var entry = newEntries.FirstOrDefault(MatchesEditingId);
        var wasUnsaved = entry is not null && entry.Id.StartsWith("new:", StringComparison.Ordinal);
        var editingIdBeforeDiscard = _editingRowId;
        if (wasUnsaved)
        {
            newEntries.Remove(entry!);
            Session.Draft.SetManagedHostsDraft(
                CloneEntries(_baselineManagedEntries),
                newEntries,
                _status.ManagedHostsFilePath);
            RebuildManagedOverlay();
            InvalidateVisibleGroupsCache();
        }

        CancelEdit();
        _showInvalidHostEditModal = false;
        _selectedManagedRowIds.Clear();
        if (!wasUnsaved && !string.IsNullOrEmpty(editingIdBeforeDiscard))
            _selectedManagedRowIds.Add(editingIdBeforeDiscard);
        _selectionAnchorRowId = wasUnsaved ? null : editingIdBeforeDiscard;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Uses the same id rule as RebuildManagedOverlay so entries without an Id still match their
    /// "managed:{LineNumber}" row.
    /// </summary>
    private bool MatchesEditingId(HostEntry e)
    {
        var rowId = string.IsNullOrEmpty(e.Id) ? $"managed:{e.LineNumber}" : e.Id;
        return string.Equals(rowId, _editingRowId, StringComparison.Ordinal);
    }

    /// <summary>
    /// Matches on either the entry Id or its line-based id, whichever equals the row id.
    /// </summary>
    private HostEntry? FindManagedEntry(HostsPageRow row)
    {
        return CurrentManagedEntries.FirstOrDefault(e =>
            string.Equals(e.Id, row.Id, StringComparison.Ordinal)
            || string.Equals($"managed:{e.LineNumber}", row.Id, StringComparison.Ordinal));
    }

    /// <summary>
    /// Splits on commas, trims and drops empty parts. Example: " a, ,b ,," gives ["a","b"].
    /// </summary>
    private static List<string> ParseNamesList(string raw) =>
        raw.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(s => !string.IsNullOrEmpty(s))
            .ToList();

    /// <summary>
    /// Copies each entry and its Names list, so changing a clone never alters the baseline or draft
    /// lists. A null Names becomes an empty list.
    /// </summary>
    private static List<HostEntry> CloneEntries(IReadOnlyList<HostEntry> entries) =>
        entries.Select(e => new HostEntry
        {
            LineNumber = e.LineNumber,
            Id = e.Id,
            Address = e.Address,
            Names = e.Names is null ? new List<string>() : new List<string>(e.Names),
            RawLine = e.RawLine,
            IsComment = e.IsComment,
            IsPassthrough = e.IsPassthrough,
            InlineComment = e.InlineComment
        }).ToList();

    /// <summary>
    /// Returns raw markup, so every interpolated path, tooltip and label is HTML-encoded first.
    /// Per-path source details are shown only when the effective sources list has exactly as many
    /// items as the path list; otherwise the paths are joined as plain encoded text.
    /// </summary>
    private MarkupString RenderAddnHostsList()
    {
        if (_status?.AddnHostsPaths is null || _status.AddnHostsPaths.Count == 0)
            return (MarkupString)"(none)";
        var eff = _status.EffectiveConfigSources?.AddnHostsPaths;
        if (eff is not null && eff.Count == _status.AddnHostsPaths.Count)
        {
            var lines = eff.Select(e =>
            {
                var src = e.Source;
                var tooltip = src?.GetReadOnlyTooltip() ?? "";
                var sourceInfo = src is null
                    ? "?"
                    : src.IsReadOnly
                        ? $"from {src.FileName}, readonly"
                        : "editable";
                return $"{WebUtility.HtmlEncode(e.Path)} <span class=\"text-muted\" title=\"{WebUtility.HtmlEncode(tooltip)}\">({WebUtility.HtmlEncode(sourceInfo)})</span>";
            });
            return (MarkupString)string.Join(", ", lines);
        }
        return (MarkupString)WebUtility.HtmlEncode(string.Join(", ", _status.AddnHostsPaths));
    }

    /// <summary>
    /// Subscribes before loading so a draft change during Load still causes a rebuild. DisposeAsync
    /// unsubscribes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Session.Changed += OnSessionChanged;
        await Load();
    }

    /// <summary>
    /// Rebuilds the overlay so changes made to the draft elsewhere appear, including a pending
    /// domain change that alters effective names. The re-render runs through InvokeAsync without
    /// being awaited.
    /// </summary>
    private void OnSessionChanged()
    {
        if (_status is not null && !string.IsNullOrEmpty(_status.ManagedHostsFilePath))
        {
            RebuildManagedOverlay();
            InvalidateVisibleGroupsCache();
        }

        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The first render imports and initializes the scroll cue module, and later renders refresh
    /// it. After that, a pending refocus request moves focus to the address input, ignoring
    /// JavaScript failures.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _hostsTableScrollCueModule = await JSRuntime.InvokeAsyncSafe<IJSObjectReference?>(
                "import", CancellationToken.None, "/js/modules/table-scroll-cue.js");
            if (_hostsTableScrollCueModule is not null)
                await _hostsTableScrollCueModule.InvokeVoidAsyncSafe("initTableScrollCue");
        }
        else if (_hostsTableScrollCueModule is not null)
        {
            await _hostsTableScrollCueModule.InvokeVoidAsyncSafe("updateTableScrollCue");
        }

        if (_refocusEditAfterRender)
        {
            _refocusEditAfterRender = false;
            if (!string.IsNullOrEmpty(_editingRowId))
            {
                try
                {
                    await _editAddressInputRef.FocusAsync();
                }
                catch (JSDisconnectedException)
                {
                }
                catch (JSException)
                {
                }
            }
        }
    }

    /// <summary>
    /// Load already stores its own failures in _error, so this catch mainly covers the re-render
    /// call.
    /// </summary>
    private async Task RefreshStatusAsync()
    {
        try
        {
            await Load();
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
            // Save already succeeded; successful navigation to this page will reload.
        }
    }

    /// <summary>
    /// Rebuilds a surviving draft on top of the freshly loaded baseline, keeping its new entries. A
    /// draft for a different managed path, compared ordinally, is left untouched.
    /// </summary>
    private void ReconcileManagedHostsDraftAfterLoad()
    {
        if (_status is null || string.IsNullOrWhiteSpace(_status.ManagedHostsFilePath))
            return;
        var draft = Session.Draft.ManagedHostsDraft;
        if (draft is null)
            return;
        if (!string.Equals(draft.ManagedHostsFilePath, _status.ManagedHostsFilePath, StringComparison.Ordinal))
            return;
        Session.Draft.SetManagedHostsDraft(
            CloneEntries(_baselineManagedEntries),
            CloneEntries(draft.NewEntries),
            _status.ManagedHostsFilePath);
    }

    /// <summary>
    /// Loads status, then baseline entries, then the non-managed rows, then reconciles the draft
    /// and rebuilds the overlay. Without effective config or a managed path, both row lists become
    /// empty. A successful load clears the selection, the anchor and the remove dialog. Any
    /// exception only sets _error, and fields assigned before the failure keep their new values.
    /// </summary>
    private async Task Load()
    {
        _error = null;
        try
        {
            _status = await StatusClient.GetStatusAsync();

            var baseline = await HostsClient.GetHostsAsync();
            _baselineManagedEntries = baseline.ToList();
            if (_status?.EffectiveConfig is not null &&
                !string.IsNullOrEmpty(_status.ManagedHostsFilePath))
            {
                var expandHosts = _status.EffectiveConfig.ExpandHosts;
                var noHosts = _status.NoHosts;
                var rawRows = await HostsClient.GetUnifiedRowsAsync(
                    expandHosts,
                    noHosts,
                    _status.ManagedHostsFilePath);
                _restUnifiedRows = rawRows.Where(r => r.SourceKind != HostsRowSourceKind.Managed).ToList();
                ReconcileManagedHostsDraftAfterLoad();
                RebuildManagedOverlay();
            }
            else
            {
                _restUnifiedRows = new List<HostsPageRow>();
                _unifiedRows = Array.Empty<HostsPageRow>();
            }

            NormalizeSourceFileFilterIfStale();
            InvalidateVisibleGroupsCache();
            _selectedManagedRowIds.Clear();
            _selectionAnchorRowId = null;
            _showRemoveHostsModal = false;
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    /// <summary>
    /// Builds one row per non-passthrough entry, with effective names computed from the
    /// expand-hosts flag and the domain values that account for the draft. The new list instance
    /// makes VisibleGroups rebuild. The filter, the editor and the selection are then checked
    /// against the new rows.
    /// </summary>
    private void RebuildManagedOverlay()
    {
        if (_status?.EffectiveConfig is null || string.IsNullOrEmpty(_status.ManagedHostsFilePath))
            return;

        var expandHosts = _status.EffectiveConfig.ExpandHosts;
        var effectiveDomains = GetEffectiveDomainValuesForPreview();
        var path = _status.ManagedHostsFilePath;
        var managedRows = new List<HostsPageRow>();
        foreach (var e in CurrentManagedEntries.Where(x => !x.IsPassthrough))
        {
            var names = (IReadOnlyList<string>?)e.Names ?? Array.Empty<string>();
            var effective = HostsEffectiveNames.Expand(names, expandHosts, effectiveDomains, e.Address ?? "");
            var rowId = string.IsNullOrEmpty(e.Id) ? $"managed:{e.LineNumber}" : e.Id;
            managedRows.Add(new HostsPageRow(
                rowId,
                HostsRowSourceKind.Managed,
                path,
                IsActive: true,
                IsEditable: true,
                UnavailableReason: null,
                Address: e.Address ?? "",
                Names: names,
                EffectiveNames: effective,
                IsComment: e.IsComment,
                LineNumber: e.LineNumber,
                InlineComment: e.InlineComment));
        }

        _unifiedRows = managedRows.Concat(_restUnifiedRows).ToList();
        NormalizeSourceFileFilterIfStale();
        ClearStaleInlineEditState();
        PruneManagedSelectionToExistingEditableRows();
    }

    /// <summary>
    /// Closes the editor and its dialog when the edited row no longer exists, for example after the
    /// draft was replaced elsewhere.
    /// </summary>
    private void ClearStaleInlineEditState()
    {
        if (string.IsNullOrEmpty(_editingRowId))
            return;
        if (_unifiedRows.Any(r => string.Equals(r.Id, _editingRowId, StringComparison.Ordinal)))
            return;
        CancelEdit();
        _showInvalidHostEditModal = false;
    }

    /// <summary>
    /// Unsubscribes first so no session callback reaches a disposed component.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        Session.Changed -= OnSessionChanged;
        await CleanupHostsTableScrollCueAsync();
    }

    /// <summary>
    /// The field is cleared before any await so other code sees no module. The finally block
    /// disposes the module even when the dispose call into JavaScript throws.
    /// </summary>
    private async Task CleanupHostsTableScrollCueAsync()
    {
        var module = _hostsTableScrollCueModule;
        _hostsTableScrollCueModule = null;
        if (module is null)
            return;
        try
        {
            await module.InvokeVoidAsyncSafe("disposeTableScrollCue");
        }
        finally
        {
            await module.DisposeAsyncSafe();
        }
    }
}
