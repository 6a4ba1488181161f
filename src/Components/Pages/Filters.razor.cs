/*
 * A Blazor page at /filters that lists dnsmasq multi-value resolver options as category groups of
 * rows and lets the user add, edit and remove them. LoadAsync fetches the service status, then
 * RebuildGroups and RebuildSourceBuilder turn it into rows, using values read through PageEditor.
 * Clicking a row's edit loads its value into one of three edit slots: the address editor, the
 * split-DNS editor, or one simple-field slot shared by the other kinds. Every save and removal
 * rewrites the whole value list for one option through ReplaceOrAppend or TryRemoveOccurrence,
 * then rebuilds the rows. A table scroll-cue JavaScript module is imported on first render,
 * updated on later renders and disposed with the page.
 */
namespace DnsmasqWebUI.Components.Pages;

using Components.EffectiveConfig;
using Components.Filters;
using Components.Shared;
using Extensions.Interop;
using Infrastructure.Client.Abstractions;
using Infrastructure.Serialization.Parsers.Filters;
using Infrastructure.Services.Dnsmasq.Filters.Abstractions;
using Infrastructure.Services.EffectiveConfig.Abstractions;
using Infrastructure.Services.UI.Notifications.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using Models.Config;
using Models.Dnsmasq;
using Models.Dnsmasq.EffectiveConfig;
using Models.Filters;
using Models.Ui;

[Route("/filters")]
public partial class Filters : ComponentBase, IAsyncDisposable
{
    [Inject] private INotificationService NotificationService { get; set; } = null!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private IOptions<ApplicationOptions> AppOptions { get; set; } = null!;
    /// <summary>
    /// Builds the grouped rows and the per-option occurrence projections whose OccurrenceId and
    /// EffectiveIndex identify a row's position in an option's value list.
    /// </summary>
    [Inject] private IFiltersPageProjectionService FiltersProjection { get; set; } = null!;
    /// <summary>
    /// All reads and writes of option values go through this editor, keyed by Field(Resolver,
    /// optionName), so the rows and the saved lists share one source.
    /// </summary>
    [Inject] private IEffectiveConfigPageEditor PageEditor { get; set; } = null!;
    [Inject] private IStatusClient StatusClient { get; set; } = null!;

    /// <summary>
    /// Section key passed to PageEditor.Field with each option name; every field this page reads or
    /// writes lives in this section.
    /// </summary>
    private const string Resolver = "resolver";

    private const string PolicyOverviewHelpText = """
Policy overview shows multi-value resolver lines as a searchable table. Changes you make here and in Effective configuration share one pending-change draft: use Save there after reviewing all edits. Flags and single-value options are only in Effective configuration to avoid duplicating controls.
""";

    private const string BlockingSectionHelpText = """
address= uses dnsmasq /domain/target syntax. Use “all domains” for /#/# or a specific pattern for /example.com/# sinkholes. Editable rows can be changed from the managed config file; read-only rows come from other includes.
""";

    private const string SplitDnsSectionHelpText = """
server=/domain/upstream sends matching queries to that resolver. rev-server=CIDR,upstream handles reverse lookups for that network. local=/domain/ answers locally only. Empty domain path in local mode saves as // for unqualified names.
""";

    private const string SafetySectionHelpText = """
These list options complement rebinding and hygiene flags in Effective configuration: rebind-domain-ok relaxes rebind checks for a name; bogus-nxdomain treats answers in a subnet as NXDOMAIN; ignore-address drops answers matching an address range.
""";

    private const string ResponseShapingSectionHelpText = """
filter-rr removes the given RR types from answers. For filter-A, filter-AAAA, filterwin2k, and no-round-robin toggles, use Effective configuration above.
""";

    private const string SetTargetingSectionHelpText = """
alias, ipset, nftset, and connmark-allowlist lines tie DNS to rewriting or firewall sets. Enable connmark-allowlist-enable and optional masks in Effective configuration; add per-mark rules here.
""";

    /// <summary>
    /// The filtered projection shown in the tables, replaced wholesale by RebuildGroups; empty
    /// until a status has loaded.
    /// </summary>
    private IReadOnlyList<FilterPolicyGroup> _groups = [];
    private DnsmasqServiceStatus? _status;
    /// <summary>
    /// Starts as an empty instance so the markup has a builder before the first load; it is rebuilt
    /// from all rows, unfiltered, after each load or change.
    /// </summary>
    private FilterSourceFileFilterBuilder _sourceFilterBuilder = new([], null);
    private string _search = string.Empty;
    private string _sourcePathFilter = string.Empty;
    /// <summary>
    /// Set only when the first-render import returns a module; CleanupFiltersTableScrollCueAsync
    /// resets it to null.
    /// </summary>
    private IJSObjectReference? _filtersTableScrollCueModule;

    /// <summary>0 = any, 1 = editable only, 2 = read-only only.</summary>
    private int _editableFilterMode;

    /// <summary>
    /// Null means no category chip is selected and every section shows; BuildQuery does not read
    /// this, so it only narrows sections through ShowSection.
    /// </summary>
    private FilterPolicyCategory? _categoryChip;

    /// <summary>
    /// The five categories in a fixed order; RowsOf and ShowSection match categories by value, so
    /// this order does not depend on the order of _groups.
    /// </summary>
    private static readonly FilterPolicyCategory[] CategoryOrder =
    [
        FilterPolicyCategory.Blocking,
        FilterPolicyCategory.SplitDns,
        FilterPolicyCategory.Safety,
        FilterPolicyCategory.ResponseShaping,
        FilterPolicyCategory.SetTargeting
    ];

    /// <summary>
    /// Both editor models are readonly instances that are reset in place (ResetForAdd, Reset)
    /// rather than replaced, so bindings to them stay valid.
    /// </summary>
    private readonly AddressEditorModel _addressModel = new();
    private readonly SplitDnsEditorModel _splitModel = new();
    /// <summary>
    /// Set by validation or by a stale-occurrence check, and cleared at the start of every save,
    /// add, remove and row edit.
    /// </summary>
    private string? _filterError;
    /// <summary>
    /// Address edit slot: with both values null a save appends; with both set, the save replaces
    /// the occurrence, but only if its value still equals the raw text.
    /// </summary>
    private string? _addressEditingRaw;
    private string? _addressEditingOccurrenceId;
    /// <summary>
    /// Split-DNS edit slot; _splitEditingKind keeps the row's original kind so SaveSplitDnsAsync
    /// can tell when the chosen mode now targets a different option.
    /// </summary>
    private string? _splitEditingRaw;
    private string? _splitEditingOccurrenceId;
    private FilterPolicyKind? _splitEditingKind;

    /// <summary>
    /// Input texts for the simple options; each Add method trims its own fields and clears them
    /// only after a successful write.
    /// </summary>
    private string _rebindDomain = string.Empty;
    private string _bogusAddr = string.Empty;
    private string _ignoreAddr = string.Empty;
    private string _filterRrType = string.Empty;
    private string _aliasLeft = string.Empty;
    private string _aliasRight = string.Empty;
    private string _ipsetDomain = string.Empty;
    private string _ipsetName = string.Empty;
    private string _nftDomain = string.Empty;
    private string _nftSpecs = string.Empty;
    private string _connMark = string.Empty;
    private string _connDomain = string.Empty;
    /// <summary>
    /// One edit slot shared by all simple kinds; an Add method uses the original value and the
    /// occurrence id only when _simpleEditKind matches its own kind.
    /// </summary>
    private string? _simpleEditOriginal;
    private string? _simpleEditOccurrenceId;
    private FilterPolicyKind? _simpleEditKind;

    private string AppTitle => AppOptions.Value.EffectiveTitle;

    /// <summary>
    /// With no chip selected, every category passes.
    /// </summary>
    private bool ShowSection(FilterPolicyCategory c) =>
        _categoryChip is null || _categoryChip == c;

    /// <summary>
    /// The "all" chip passes null, so it is marked active exactly when _categoryChip is null.
    /// </summary>
    private string ChipClass(FilterPolicyCategory? c) => _categoryChip == c ? "active" : "";

    /// <summary>
    /// The button reads "Save" only while the shared simple slot holds a row of this same kind.
    /// </summary>
    private string SimpleAddButtonLabel(FilterPolicyKind kind) =>
        _simpleEditKind == kind && _simpleEditOriginal is not null ? "Save" : "Add";

    private void SetCategoryChip(FilterPolicyCategory? c)
    {
        _categoryChip = c;
        OnFilterChanged();
    }

    /// <summary>
    /// Mode 1 gives editable true, mode 2 gives false, and any other value gives null (no filter).
    /// A path filter that is only whitespace becomes null. The search text is passed as typed,
    /// without trimming.
    /// </summary>
    private FilterPolicyQueryState BuildQuery()
    {
        var editable = _editableFilterMode switch
        {
            1 => true,
            2 => false,
            _ => (bool?)null
        };

        return new FilterPolicyQueryState(
            _search,
            null,
            string.IsNullOrWhiteSpace(_sourcePathFilter) ? null : _sourcePathFilter.Trim(),
            editable);
    }

    /// <summary>
    /// Option values come from PageEditor.GetEffectiveMultiValues, the same source ReplaceOrAppend
    /// writes to, so a rebuild after a change shows the new lists.
    /// </summary>
    private void RebuildGroups()
    {
        if (_status is null)
        {
            _groups = [];
            return;
        }

        _groups = FiltersProjection.BuildGroups(
            _status,
            BuildQuery(),
            optionName => PageEditor.GetEffectiveMultiValues(_status, PageEditor.Field(Resolver, optionName)));
    }

    /// <summary>
    /// Uses an empty query so the source-file choices cover every row, whatever search, path or
    /// editable filter is active at the moment.
    /// </summary>
    private void RebuildSourceBuilder()
    {
        if (_status is null)
        {
            _sourceFilterBuilder = new FilterSourceFileFilterBuilder([], null);
            return;
        }

        var rows = FiltersProjection.BuildGroups(
                _status,
                new FilterPolicyQueryState(string.Empty, null, null, null),
                optionName => PageEditor.GetEffectiveMultiValues(_status, PageEditor.Field(Resolver, optionName)))
            .SelectMany(g => g.Rows)
            .ToList();

        // The managed file path is passed in with the rows.
        _sourceFilterBuilder = new FilterSourceFileFilterBuilder(rows, _status.ManagedFilePath);
    }

    /// <summary>
    /// A category with no group yields an empty list rather than null.
    /// </summary>
    private IReadOnlyList<FilterPolicyRow> RowsOf(FilterPolicyCategory cat) =>
        _groups.FirstOrDefault(g => g.Category == cat)?.Rows ?? [];

    /// <summary>
    /// Only the groups depend on the query, so the source builder is not rebuilt here.
    /// </summary>
    private void OnFilterChanged()
    {
        RebuildGroups();
        StateHasChanged();
    }

    /// <summary>
    /// Runs synchronously and returns a completed task. On a stale edit the slot is kept, so the
    /// error shows beside the still-open editor. The slot is reset only after a successful write.
    /// </summary>
    private Task SaveAddressAsync()
    {
        _filterError = null;
        var fields = _addressModel.ToFields();
        var line = fields.ToConfigLine();
        if (string.IsNullOrWhiteSpace(line))
        {
            _filterError = "Enter a valid address rule.";
            return Task.CompletedTask;
        }

        if (!ReplaceOrAppend("address", line.Trim(), _addressEditingRaw, _addressEditingOccurrenceId))
        {
            return Task.CompletedTask;
        }

        CancelAddressEdit();
        return Task.CompletedTask;
    }

    private void CancelAddressEdit()
    {
        _addressEditingRaw = null;
        _addressEditingOccurrenceId = null;
        _addressModel.ResetForAdd();
        StateHasChanged();
    }

    private Task SaveSplitDnsAsync()
    {
        _filterError = null;
        // A null or blank result means the model found the fields incomplete for the chosen mode.
        var line = _splitModel.TryBuildConfigLine();
        if (string.IsNullOrWhiteSpace(line))
        {
            _filterError = "Fill in all fields for this rule type.";
            return Task.CompletedTask;
        }

        // Any mode other than Forward or Reverse saves as "local".
        var option = _splitModel.Mode switch
        {
            SplitDnsRuleMode.Forward => "server",
            SplitDnsRuleMode.Reverse => "rev-server",
            _ => "local"
        };

        var trimmedLine = line.Trim();
        // When the edited row's option differs from the option for the new mode, the rule moves
        // instead of being replaced. For example, a server row switched to Local mode is removed
        // from "server" and then appended to "local". If the removal fails, nothing is added.
        if (_splitEditingRaw is not null && _splitEditingKind is { } prevKind)
        {
            var prevName = OptionNameForKind(prevKind);
            if (prevName is not null &&
                !string.Equals(prevName, option, StringComparison.Ordinal))
            {
                if (!TryRemoveOccurrence(prevName, _splitEditingRaw, _splitEditingOccurrenceId))
                {
                    return Task.CompletedTask;
                }

                // With a null original and id, ReplaceOrAppend takes the append path, which does
                // not fail; an identical existing line is simply not duplicated.
                if (!ReplaceOrAppend(option, trimmedLine, null, null))
                {
                    return Task.CompletedTask;
                }

                CancelSplitEdit();
                return Task.CompletedTask;
            }
        }

        // Same option, or not editing: this replaces the occurrence in place, or appends when no
        // row was being edited.
        if (!ReplaceOrAppend(option, trimmedLine, _splitEditingRaw, _splitEditingOccurrenceId))
        {
            return Task.CompletedTask;
        }

        CancelSplitEdit();
        return Task.CompletedTask;
    }

    private void CancelSplitEdit()
    {
        _splitEditingRaw = null;
        _splitEditingOccurrenceId = null;
        _splitEditingKind = null;
        _splitModel.Reset();
        StateHasChanged();
    }

    /// <summary>
    /// If the shared slot holds another kind, the value is appended. For example, after starting to
    /// edit a bogus-nxdomain row, Add here adds a new rebind-domain-ok line and leaves that row
    /// unchanged.
    /// </summary>
    private void AddRebindDomainOk()
    {
        _filterError = null;
        var d = _rebindDomain.Trim();
        if (string.IsNullOrEmpty(d))
        {
            _filterError = "Enter a domain.";
            return;
        }

        if (!ReplaceOrAppend("rebind-domain-ok", d,
                _simpleEditKind == FilterPolicyKind.RebindDomainOk ? _simpleEditOriginal : null,
                _simpleEditKind == FilterPolicyKind.RebindDomainOk ? _simpleEditOccurrenceId : null))
        {
            return;
        }

        _rebindDomain = string.Empty;
        ClearSimpleEdit();
    }

    private void AddBogusNxdomain()
    {
        _filterError = null;
        var v = _bogusAddr.Trim();
        if (string.IsNullOrEmpty(v))
        {
            _filterError = "Enter an address or subnet.";
            return;
        }

        if (!ReplaceOrAppend("bogus-nxdomain", v,
                _simpleEditKind == FilterPolicyKind.BogusNxdomain ? _simpleEditOriginal : null,
                _simpleEditKind == FilterPolicyKind.BogusNxdomain ? _simpleEditOccurrenceId : null))
        {
            return;
        }

        _bogusAddr = string.Empty;
        ClearSimpleEdit();
    }

    private void AddIgnoreAddress()
    {
        _filterError = null;
        var v = _ignoreAddr.Trim();
        if (string.IsNullOrEmpty(v))
        {
            _filterError = "Enter an address or subnet.";
            return;
        }

        if (!ReplaceOrAppend("ignore-address", v,
                _simpleEditKind == FilterPolicyKind.IgnoreAddress ? _simpleEditOriginal : null,
                _simpleEditKind == FilterPolicyKind.IgnoreAddress ? _simpleEditOccurrenceId : null))
        {
            return;
        }

        _ignoreAddr = string.Empty;
        ClearSimpleEdit();
    }

    private void AddFilterRr()
    {
        _filterError = null;
        // The input is parsed into record types and rejoined with commas. If the parse yields no
        // types, the line is empty and is rejected below.
        var line = string.Join(",", FilterRrRuleFields.Parse(_filterRrType).RecordTypes);
        if (string.IsNullOrEmpty(line))
        {
            _filterError = "RR type is required.";
            return;
        }

        if (!ReplaceOrAppend("filter-rr", line,
                _simpleEditKind == FilterPolicyKind.FilterRr ? _simpleEditOriginal : null,
                _simpleEditKind == FilterPolicyKind.FilterRr ? _simpleEditOccurrenceId : null))
        {
            return;
        }

        _filterRrType = string.Empty;
        ClearSimpleEdit();
    }

    private void AddAlias()
    {
        _filterError = null;
        var left = _aliasLeft.Trim();
        var right = _aliasRight.Trim();
        if (string.IsNullOrEmpty(left) || string.IsNullOrEmpty(right))
        {
            _filterError = "Both alias fields are required.";
            return;
        }

        // Saved as "left,right" from the two trimmed fields.
        if (!ReplaceOrAppend("alias", $"{left},{right}",
                _simpleEditKind == FilterPolicyKind.Alias ? _simpleEditOriginal : null,
                _simpleEditKind == FilterPolicyKind.Alias ? _simpleEditOccurrenceId : null))
        {
            return;
        }

        _aliasLeft = string.Empty;
        _aliasRight = string.Empty;
        ClearSimpleEdit();
    }

    private void AddIpset()
    {
        _filterError = null;
        var dom = _ipsetDomain.Trim();
        var set = _ipsetName.Trim();
        if (string.IsNullOrEmpty(dom) || string.IsNullOrEmpty(set))
        {
            _filterError = "Domain path and set name are required.";
            return;
        }

        // The domain field is wrapped in slashes. For example, domain "example.com" and set
        // "blocked" give "/example.com/blocked"; inner slashes in the domain field are kept as
        // typed.
        var line = $"/{dom}/{set}";
        if (!ReplaceOrAppend("ipset", line,
                _simpleEditKind == FilterPolicyKind.Ipset ? _simpleEditOriginal : null,
                _simpleEditKind == FilterPolicyKind.Ipset ? _simpleEditOccurrenceId : null))
        {
            return;
        }

        _ipsetDomain = string.Empty;
        _ipsetName = string.Empty;
        ClearSimpleEdit();
    }

    private void AddNftset()
    {
        _filterError = null;
        var dom = _nftDomain.Trim();
        var spec = _nftSpecs.Trim();
        if (string.IsNullOrEmpty(dom) || string.IsNullOrEmpty(spec))
        {
            _filterError = "Domain path and nft set spec are required.";
            return;
        }

        // Built the same way as ipset. For example, "example.com" with spec "inet#filter#s" gives
        // "/example.com/inet#filter#s".
        var line = $"/{dom}/{spec}";
        if (!ReplaceOrAppend("nftset", line,
                _simpleEditKind == FilterPolicyKind.Nftset ? _simpleEditOriginal : null,
                _simpleEditKind == FilterPolicyKind.Nftset ? _simpleEditOccurrenceId : null))
        {
            return;
        }

        _nftDomain = string.Empty;
        _nftSpecs = string.Empty;
        ClearSimpleEdit();
    }

    private void AddConnmarkAllowlist()
    {
        _filterError = null;
        var mark = _connMark.Trim();
        var domain = _connDomain.Trim();
        if (string.IsNullOrEmpty(mark) || string.IsNullOrEmpty(domain))
        {
            _filterError = "Mark and domain are required.";
            return;
        }

        // Saved as "mark,domain" from the two trimmed fields.
        if (!ReplaceOrAppend("connmark-allowlist", $"{mark},{domain}",
                _simpleEditKind == FilterPolicyKind.ConnmarkAllowlist ? _simpleEditOriginal : null,
                _simpleEditKind == FilterPolicyKind.ConnmarkAllowlist ? _simpleEditOccurrenceId : null))
        {
            return;
        }

        _connMark = string.Empty;
        _connDomain = string.Empty;
        ClearSimpleEdit();
    }

    /// <summary>
    /// Returns false only for a stale edit: the occurrence id is no longer found, the index is out
    /// of range, or the value at that index no longer equals the original by ordinal comparison. In
    /// that case nothing is written. Without an edit slot, a line that already exists is not added
    /// again, but the list is still written, the field activated and the page refreshed.
    /// </summary>
    private bool ReplaceOrAppend(string option, string line, string? original, string? occurrenceId)
    {
        var field = PageEditor.Field(Resolver, option);
        // A copied list, so changes affect the editor only through ReplaceMultiValues.
        var current = PageEditor.GetEffectiveMultiValues(_status, field).ToList();
        if (occurrenceId is not null && original is not null)
        {
            if (!TryLocateOccurrenceIndex(option, current, occurrenceId, out var occurrenceIndex) ||
                occurrenceIndex < 0 ||
                occurrenceIndex >= current.Count ||
                !string.Equals(current[occurrenceIndex], original, StringComparison.Ordinal))
            {
                _filterError = "This rule changed while you were editing it. Reopen the editor and try again.";
                return false;
            }

            current[occurrenceIndex] = line;
        }
        else if (!current.Contains(line, StringComparer.Ordinal))
        {
            current.Add(line);
        }

        // The whole list is written back, then the field is activated, then both projections are
        // rebuilt so the tables show the new list.
        PageEditor.ReplaceMultiValues(_status, field, current);
        PageEditor.Activate(field);
        RefreshAfterMutation();
        return true;
    }

    /// <summary>
    /// A null occurrence id returns false without setting an error. A null expectedRaw skips the
    /// value check, so only the located position decides what is removed.
    /// </summary>
    private bool TryRemoveOccurrence(string option, string? expectedRaw, string? occurrenceId)
    {
        if (occurrenceId is null)
        {
            return false;
        }

        var field = PageEditor.Field(Resolver, option);
        var current = PageEditor.GetEffectiveMultiValues(_status, field).ToList();
        if (!TryLocateOccurrenceIndex(option, current, occurrenceId, out var occurrenceIndex) ||
            occurrenceIndex < 0 ||
            occurrenceIndex >= current.Count ||
            (expectedRaw is not null && !string.Equals(current[occurrenceIndex], expectedRaw, StringComparison.Ordinal)))
        {
            _filterError = "This rule changed before it could be removed. Refresh the table and try again.";
            return false;
        }

        // Removes exactly one position, so other identical lines in the same option are kept.
        current.RemoveAt(occurrenceIndex);
        PageEditor.ReplaceMultiValues(_status, field, current);
        PageEditor.Activate(field);
        RefreshAfterMutation();
        return true;
    }

    /// <summary>
    /// Projects occurrences over the list the caller has just read, rather than over the status, so
    /// the index matches that list. The first ordinal id match wins. Callers still range-check the
    /// returned EffectiveIndex.
    /// </summary>
    private bool TryLocateOccurrenceIndex(string option, IReadOnlyList<string> current, string occurrenceId, out int index)
    {
        var occurrences = FiltersProjection.ProjectOccurrences(_status!, option, current);
        var match = occurrences.FirstOrDefault(p => string.Equals(p.OccurrenceId, occurrenceId, StringComparison.Ordinal));
        if (match is null)
        {
            index = -1;
            return false;
        }

        index = match.EffectiveIndex;
        return true;
    }

    /// <summary>
    /// Both rebuilds are needed: the source builder is derived from all rows, so adding or removing
    /// a line changes its input too.
    /// </summary>
    private void RefreshAfterMutation()
    {
        RebuildGroups();
        RebuildSourceBuilder();
        StateHasChanged();
    }

    /// <summary>
    /// All three edit slots are cleared first, so at most one editor is in edit mode.
    /// ClearSimpleEdit leaves the simple input texts in place; only the fields for the chosen kind
    /// are overwritten below. Kinds not listed below leave every slot cleared.
    /// </summary>
    private void OnRowEdit(FilterPolicyRow row)
    {
        _filterError = null;
        ClearSimpleEdit();
        CancelAddressEdit();
        CancelSplitEdit();

        switch (row.Kind)
        {
            case FilterPolicyKind.Address:
                _addressModel.LoadFrom(row.RawValue);
                // The untrimmed raw value is stored because ReplaceOrAppend compares it by ordinal
                // with the current list entry.
                _addressEditingRaw = row.RawValue;
                _addressEditingOccurrenceId = row.OccurrenceId;
                break;
            case FilterPolicyKind.Server:
                _splitModel.LoadFromServerValue(row.RawValue);
                _splitEditingRaw = row.RawValue;
                _splitEditingOccurrenceId = row.OccurrenceId;
                _splitEditingKind = row.Kind;
                break;
            case FilterPolicyKind.RevServer:
                _splitModel.LoadFromRevServerValue(row.RawValue);
                _splitEditingRaw = row.RawValue;
                _splitEditingOccurrenceId = row.OccurrenceId;
                _splitEditingKind = row.Kind;
                break;
            case FilterPolicyKind.Local:
                _splitModel.LoadFromLocalValue(row.RawValue);
                _splitEditingRaw = row.RawValue;
                _splitEditingOccurrenceId = row.OccurrenceId;
                _splitEditingKind = row.Kind;
                break;
            case FilterPolicyKind.RebindDomainOk:
                // The input shows the trimmed text, while the untrimmed original is kept for the
                // stale-value check.
                _rebindDomain = row.RawValue.Trim();
                _simpleEditOriginal = row.RawValue;
                _simpleEditOccurrenceId = row.OccurrenceId;
                _simpleEditKind = row.Kind;
                break;
            case FilterPolicyKind.BogusNxdomain:
                _bogusAddr = row.RawValue.Trim();
                _simpleEditOriginal = row.RawValue;
                _simpleEditOccurrenceId = row.OccurrenceId;
                _simpleEditKind = row.Kind;
                break;
            case FilterPolicyKind.IgnoreAddress:
                _ignoreAddr = row.RawValue.Trim();
                _simpleEditOriginal = row.RawValue;
                _simpleEditOccurrenceId = row.OccurrenceId;
                _simpleEditKind = row.Kind;
                break;
            case FilterPolicyKind.FilterRr:
            {
                _filterRrType = row.RawValue.Trim();
                _simpleEditOriginal = row.RawValue;
                _simpleEditOccurrenceId = row.OccurrenceId;
                _simpleEditKind = row.Kind;
                break;
            }
            case FilterPolicyKind.Alias:
            {
                // When the parser reports the value as raw, the whole trimmed value goes into the
                // left field and the right stays empty, so AddAlias rejects a save until the right
                // field is filled in.
                var parsed = AliasRuleFields.Parse(row.RawValue);
                if (!parsed.IsRaw)
                {
                    _aliasLeft = parsed.Left;
                    _aliasRight = parsed.Right;
                }
                else
                {
                    _aliasLeft = row.RawValue.Trim();
                    _aliasRight = string.Empty;
                }

                _simpleEditOriginal = row.RawValue;
                _simpleEditOccurrenceId = row.OccurrenceId;
                _simpleEditKind = row.Kind;
                break;
            }
            case FilterPolicyKind.Ipset:
            {
                // Same fallback as alias: an unparsed value lands in the domain field with an
                // empty set name, which AddIpset will not save as is.
                var parsed = IpsetRuleFields.Parse(row.RawValue);
                if (!parsed.IsRaw)
                {
                    _ipsetDomain = parsed.DomainPath;
                    _ipsetName = parsed.SetName;
                }
                else
                {
                    _ipsetDomain = row.RawValue.Trim();
                    _ipsetName = string.Empty;
                }

                _simpleEditOriginal = row.RawValue;
                _simpleEditOccurrenceId = row.OccurrenceId;
                _simpleEditKind = row.Kind;
                break;
            }
            case FilterPolicyKind.Nftset:
            {
                var parsed = NftsetRuleFields.Parse(row.RawValue);
                if (!parsed.IsRaw)
                {
                    _nftDomain = parsed.DomainPath;
                    _nftSpecs = parsed.SetSpecs;
                }
                else
                {
                    _nftDomain = row.RawValue.Trim();
                    _nftSpecs = string.Empty;
                }

                _simpleEditOriginal = row.RawValue;
                _simpleEditOccurrenceId = row.OccurrenceId;
                _simpleEditKind = row.Kind;
                break;
            }
            case FilterPolicyKind.ConnmarkAllowlist:
            {
                // Unparsed values go into the mark field with an empty domain, so a save needs the
                // domain to be entered first.
                var parsed = ConnmarkAllowlistRuleFields.Parse(row.RawValue);
                if (!parsed.IsRaw)
                {
                    _connMark = parsed.Mark;
                    _connDomain = parsed.Domain;
                }
                else
                {
                    _connMark = row.RawValue.Trim();
                    _connDomain = string.Empty;
                }

                _simpleEditOriginal = row.RawValue;
                _simpleEditOccurrenceId = row.OccurrenceId;
                _simpleEditKind = row.Kind;
                break;
            }
        }

        StateHasChanged();
    }

    /// <summary>
    /// Read-only rows and kinds with no option name are ignored silently. After a successful
    /// removal, any edit slot that still points at the removed occurrence is cleared, so a later
    /// save cannot target an id that no longer exists.
    /// </summary>
    private void OnRowRemove(FilterPolicyRow row)
    {
        if (!row.IsEditable)
        {
            return;
        }

        _filterError = null;
        var option = OptionNameForKind(row.Kind);
        if (option is null)
        {
            return;
        }

        if (!TryRemoveOccurrence(option, row.RawValue, row.OccurrenceId))
        {
            return;
        }

        if (_splitEditingOccurrenceId is not null &&
            string.Equals(_splitEditingOccurrenceId, row.OccurrenceId, StringComparison.Ordinal))
        {
            CancelSplitEdit();
        }

        if (_addressEditingOccurrenceId is not null &&
            string.Equals(_addressEditingOccurrenceId, row.OccurrenceId, StringComparison.Ordinal))
        {
            CancelAddressEdit();
        }

        if (_simpleEditOccurrenceId is not null &&
            string.Equals(_simpleEditOccurrenceId, row.OccurrenceId, StringComparison.Ordinal))
        {
            ClearSimpleEdit();
        }
    }

    /// <summary>
    /// Maps a row kind to the option name used with PageEditor.Field. Any other kind gives null,
    /// which makes removal and the split-DNS kind change do nothing.
    /// </summary>
    private static string? OptionNameForKind(FilterPolicyKind k) => k switch
    {
        FilterPolicyKind.Address => "address",
        FilterPolicyKind.Server => "server",
        FilterPolicyKind.RevServer => "rev-server",
        FilterPolicyKind.Local => "local",
        FilterPolicyKind.RebindDomainOk => "rebind-domain-ok",
        FilterPolicyKind.BogusNxdomain => "bogus-nxdomain",
        FilterPolicyKind.IgnoreAddress => "ignore-address",
        FilterPolicyKind.FilterRr => "filter-rr",
        FilterPolicyKind.Alias => "alias",
        FilterPolicyKind.Ipset => "ipset",
        FilterPolicyKind.Nftset => "nftset",
        FilterPolicyKind.ConnmarkAllowlist => "connmark-allowlist",
        _ => null
    };

    /// <summary>
    /// Clears only the shared slot, not the input texts; each Add method empties its own inputs.
    /// </summary>
    private void ClearSimpleEdit()
    {
        _simpleEditOriginal = null;
        _simpleEditOccurrenceId = null;
        _simpleEditKind = null;
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    /// <summary>
    /// The module is imported once, on the first render. Later renders call the update only if the
    /// import returned a module, so a failed import turns the cue off for the page's lifetime.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _filtersTableScrollCueModule = await JSRuntime.InvokeAsyncSafe<IJSObjectReference>("import", "/js/modules/table-scroll-cue.js");
            if (_filtersTableScrollCueModule is not null)
            {
                await _filtersTableScrollCueModule.InvokeVoidAsyncSafe("initTableScrollCue");
            }
        }
        else if (_filtersTableScrollCueModule is not null)
        {
            await _filtersTableScrollCueModule.InvokeVoidAsyncSafe("updateTableScrollCue");
        }
    }

    public async ValueTask DisposeAsync()
    {
        await CleanupFiltersTableScrollCueAsync();
    }

    /// <summary>
    /// The field is cleared before any await, so a repeated call returns early. The finally block
    /// disposes the module reference even if the dispose call throws.
    /// </summary>
    private async Task CleanupFiltersTableScrollCueAsync()
    {
        var m = _filtersTableScrollCueModule;
        _filtersTableScrollCueModule = null;
        if (m is null) return;
        try
        {
            await m.InvokeVoidAsyncSafe("disposeTableScrollCue");
        }
        finally
        {
            await m.DisposeAsyncSafe();
        }
    }

    /// <summary>
    /// InvokeAsync marshals StateHasChanged onto the renderer's context, so this can run from
    /// outside a render or event handler. Any failure is swallowed and the previous status and rows
    /// stay shown.
    /// </summary>
    private async Task RefreshStatusAsync()
    {
        try
        {
            _status = await StatusClient.GetStatusAsync();
            RebuildGroups();
            RebuildSourceBuilder();
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
            /* keep prior data */
        }
    }

    /// <summary>
    /// If the first load fails, _status stays null: the page keeps showing the loading spinner and
    /// the error is shown as a notification.
    /// </summary>
    private async Task LoadAsync()
    {
        // No StateHasChanged is needed here, because Blazor renders again once OnInitializedAsync
        // completes.
        try
        {
            _status = await StatusClient.GetStatusAsync();
            RebuildGroups();
            RebuildSourceBuilder();
        }
        catch (Exception ex)
        {
            NotificationService.ShowError("Could not load the configuration: " + ex.Message);
        }
    }
}
