/*
 * Holds one connection's draft: the option changes, the managed hosts draft, the per-field and
 * cross-option issues, and the edit-mode and active-field state. Every mutator goes through
 * Update, which applies the change under a lock, rebuilds the PendingChanges and
 * validation-summary lists, and then raises Changed so subscribed components re-render. The
 * getters read those rebuilt lists without locking, because each Update swaps in new lists instead
 * of changing the old ones. ApplyAsync passes the pending list to the save service unless the
 * summary holds an error, and AcceptAppliedChanges afterwards empties the draft.
 */
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.Hosts;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Editing;

/// <summary>
/// The draft of one connection. Every page and the page editor share it, so an edit made on one
/// page shows as pending on the others until it is saved or discarded.
/// </summary>
public sealed class EffectiveConfigEditSession(IEffectiveConfigSaveService saveService)
    : IEffectiveConfigEditSession, IEffectiveConfigUiState, IEffectiveConfigDraft, IApplicationScopedService
{
    private readonly object _lock = new();
    /// <summary>
    /// Option changes are kept in the order first committed, and a later commit for the same option
    /// keeps that slot.
    /// </summary>
    private readonly List<PendingOptionChange> _changes = new();
    /// <summary>
    /// Keys are the lowercased section and option ids built by Key, so ids that differ only in case
    /// share one entry.
    /// </summary>
    private readonly Dictionary<(string, string), IReadOnlyList<FieldIssue>> _fieldIssues = new();
    private IReadOnlyList<FieldIssue> _crossOptionIssues = [];
    /// <summary>
    /// Rebuilt by every Update and then only replaced, never modified, so a list already handed out
    /// stays stable.
    /// </summary>
    private IReadOnlyList<PendingDnsmasqChange> _pending = [];
    private IReadOnlyList<FieldIssue> _summary = [];

    /// <summary>
    /// Raised after every Update and outside the lock, so handlers run without holding it.
    /// </summary>
    public event Action? Changed;

    public IEffectiveConfigUiState Ui => this;

    public IEffectiveConfigDraft Draft => this;

    public bool IsEditMode { get; private set; }

    public string? ActiveFieldKey { get; private set; }

    public IReadOnlyList<PendingDnsmasqChange> PendingChanges => _pending;

    public PendingManagedHostsChange? ManagedHostsDraft { get; private set; }

    public void EnterEditMode() => Update(() => IsEditMode = true);

    public void ExitEditMode() => Update(() => (IsEditMode, ActiveFieldKey) = (false, null));

    /// <summary>
    /// Sets edit mode in the same step, so a field is never active while edit mode is off.
    /// </summary>
    public void ActivateField(string fieldKey) => Update(() => (IsEditMode, ActiveFieldKey) = (true, fieldKey));

    public void DeactivateField() => Update(() => ActiveFieldKey = null);

    public void TrackCommit(EffectiveConfigEditCommittedArgs args) => Update(() =>
    {
        // The entry is removed and then possibly reinserted at the same index, so a re-edited
        // option keeps its place in the list.
        var index = _changes.FindIndex(c => Is(c, args.SectionId, args.OptionName));
        if (index >= 0)
            _changes.RemoveAt(index);
        // A commit whose new value equals its own old value leaves no entry. For example, with a
        // disk value of 5 as the old value, committing 8 and then 5 removes the pending change.
        if (!SameValue(args.OldValue, args.NewValue))
            _changes.Insert(index >= 0 ? index : _changes.Count,
                new PendingOptionChange(args.SectionId, args.OptionName, args.OldValue, args.NewValue, args.SourceFilePath));
    });

    public void RevertChange(string sectionId, string optionName) => Update(() =>
    {
        _changes.RemoveAll(c => Is(c, sectionId, optionName));
        // Dropping the field's issues as well stops a reverted option from still blocking the
        // save.
        _fieldIssues.Remove(Key(sectionId, optionName));
    });

    public void SetManagedHostsDraft(IReadOnlyList<HostEntry> oldEntries, IReadOnlyList<HostEntry> newEntries, string managedHostsFilePath) =>
        Update(() => ManagedHostsDraft = new PendingManagedHostsChange(oldEntries, newEntries, managedHostsFilePath));

    public void RevertManagedHostsDraft() => Update(() => ManagedHostsDraft = null);

    /// <summary>
    /// Clear leaves IsEditMode and ActiveFieldKey as they are.
    /// </summary>
    public void DiscardAllDraft() => Update(Clear);

    public IReadOnlyList<FieldIssue> GetValidationSummary() => _summary;

    /// <summary>
    /// Only Error severity blocks the save; any other severity only shows in the summary.
    /// </summary>
    public bool HasBlockingValidationErrors() => _summary.Any(i => i.Severity == FieldIssueSeverity.Error);

    public void SetCrossOptionIssues(IReadOnlyList<FieldIssue> issues) => Update(() => _crossOptionIssues = issues);

    public void SetFieldIssues(string sectionId, string optionName, IReadOnlyList<FieldIssue> issues) => Update(() =>
    {
        // An empty list removes the key, so an entry present in the dictionary always has at least
        // one issue.
        if (issues.Count == 0)
            _fieldIssues.Remove(Key(sectionId, optionName));
        else
            _fieldIssues[Key(sectionId, optionName)] = issues;
    });

    public async Task<EffectiveConfigSaveResult> ApplyAsync()
    {
        // Checks the summary from the last Update and returns without calling the save service.
        if (HasBlockingValidationErrors())
            return new EffectiveConfigSaveResult { UserMessage = "Fix the errors before saving." };
        // Hands over the current snapshot; an Update during the save replaces _pending rather than
        // altering this list.
        return await saveService.SaveAsync(_pending);
    }

    /// <summary>
    /// Empties the draft in the same way as DiscardAllDraft.
    /// </summary>
    public void AcceptAppliedChanges() => Update(Clear);

    private void Clear()
    {
        _changes.Clear();
        _fieldIssues.Clear();
        _crossOptionIssues = [];
        ManagedHostsDraft = null;
    }

    /// <summary>
    /// Applies a change under the lock, rebuilds the lists the components read during render,
    /// then raises Changed outside the lock.
    /// </summary>
    private void Update(Action change)
    {
        lock (_lock)
        {
            change();
            // The hosts draft, when present, goes after all option changes.
            _pending = ManagedHostsDraft is null ? _changes.ToList<PendingDnsmasqChange>() : [.. _changes, ManagedHostsDraft];
            // The summary lists field issues in dictionary order, followed by the cross-option
            // issues.
            _summary = _fieldIssues.Values.SelectMany(i => i).Concat(_crossOptionIssues).ToList();
        }
        Changed?.Invoke();
    }

    private static (string, string) Key(string sectionId, string optionName) =>
        (sectionId.ToLowerInvariant(), optionName.ToLowerInvariant());

    /// <summary>
    /// Case-insensitive ordinal match, consistent with the lowercased keys used for field issues.
    /// </summary>
    private static bool Is(PendingOptionChange change, string sectionId, string optionName) =>
        string.Equals(change.SectionId, sectionId, StringComparison.OrdinalIgnoreCase)
        && string.Equals(change.OptionName, optionName, StringComparison.OrdinalIgnoreCase);

    /// <summary>Lists compare item by item; other values by Equals.</summary>
    private static bool SameValue(object? a, object? b) =>
        a is IEnumerable<string> left && b is IEnumerable<string> right ? left.SequenceEqual(right) : Equals(a, b);
}
