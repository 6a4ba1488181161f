using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.Hosts;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;

/// <summary>
/// The edit state of one connection, shared by every page: edit mode and the active field (Ui),
/// and the pending changes with their issues (Draft). Changed is raised after every change.
/// </summary>
public interface IEffectiveConfigEditSession
{
    IEffectiveConfigUiState Ui { get; }

    IEffectiveConfigDraft Draft { get; }

    event Action? Changed;
}

public interface IEffectiveConfigUiState
{
    bool IsEditMode { get; }

    /// <summary>"{sectionId}:{optionName}" of the field being edited, or null.</summary>
    string? ActiveFieldKey { get; }

    void EnterEditMode();

    /// <summary>Leaves edit mode and closes the active field.</summary>
    void ExitEditMode();

    /// <summary>Opens a field's editor, entering edit mode first when needed.</summary>
    void ActivateField(string fieldKey);

    void DeactivateField();
}

public interface IEffectiveConfigDraft
{
    /// <summary>At most one change per option, and at most one managed hosts change.</summary>
    IReadOnlyList<PendingDnsmasqChange> PendingChanges { get; }

    PendingManagedHostsChange? ManagedHostsDraft { get; }

    /// <summary>Adds or replaces the option's change; a value equal to the one on disk drops it.</summary>
    void TrackCommit(EffectiveConfigEditCommittedArgs args);

    void RevertChange(string sectionId, string optionName);

    void SetManagedHostsDraft(IReadOnlyList<HostEntry> oldEntries, IReadOnlyList<HostEntry> newEntries, string managedHostsFilePath);

    void RevertManagedHostsDraft();

    void DiscardAllDraft();

    IReadOnlyList<FieldIssue> GetValidationSummary();

    /// <summary>True when an issue of Error severity would stop the save.</summary>
    bool HasBlockingValidationErrors();

    /// <summary>Replaces the issues found across options.</summary>
    void SetCrossOptionIssues(IReadOnlyList<FieldIssue> issues);

    /// <summary>Replaces the issues of one field (set by a page editor).</summary>
    void SetFieldIssues(string sectionId, string optionName, IReadOnlyList<FieldIssue> issues);

    /// <summary>Writes, checks and reloads the pending changes; never throws.</summary>
    Task<EffectiveConfigSaveResult> ApplyAsync();

    /// <summary>After a write: the pending changes and their issues are cleared.</summary>
    void AcceptAppliedChanges();
}

/// <summary>
/// A field of the shared section, as the structured page editors name it.
/// </summary>
public sealed record EffectiveConfigFieldRef(string SectionId, string OptionName);

/// <summary>
/// Lets a page (DNS records, filters) edit options of the shared draft: every edit enters edit
/// mode, so the section offers Save.
/// </summary>
public interface IEffectiveConfigPageEditor
{
    void EnsureEditMode();

    EffectiveConfigFieldRef Field(string sectionId, string optionName);

    void ClearFieldIssues(EffectiveConfigFieldRef field);

    /// <summary>The pending list of a repeatable option, else its values on disk.</summary>
    IReadOnlyList<string> GetEffectiveMultiValues(DnsmasqServiceStatus? status, EffectiveConfigFieldRef field);

    /// <summary>The pending value of an option, else its value on disk.</summary>
    object? GetEffectiveValue(DnsmasqServiceStatus? status, EffectiveConfigFieldRef field);

    void ReplaceMultiValues(DnsmasqServiceStatus? status, EffectiveConfigFieldRef field, IReadOnlyList<string> values);

    void SetSingleValue(DnsmasqServiceStatus? status, EffectiveConfigFieldRef field, object? value);

    void Activate(EffectiveConfigFieldRef field);
}

/// <summary>
/// The descriptors of each section's options for one status.
/// </summary>
public interface IEffectiveConfigDescriptorProvider
{
    IReadOnlyDictionary<string, IReadOnlyList<EffectiveConfigFieldDescriptor>> GetBySection(
        DnsmasqServiceStatus status,
        IReadOnlyList<Metadata.EffectiveConfigSections.SectionDef> sections);

    /// <summary>The descriptor of one option, or null for an option the app does not read.</summary>
    EffectiveConfigFieldDescriptor? Get(DnsmasqServiceStatus status, string sectionId, string optionName);
}

/// <summary>
/// Writes the managed files and reloads dnsmasq; neither call throws.
/// </summary>
public interface IEffectiveConfigSaveService
{
    Task<EffectiveConfigSaveResult> SaveAsync(IReadOnlyList<PendingDnsmasqChange> changes);

    Task<EffectiveConfigRestoreResult> RestoreAsync(IReadOnlyList<DnsmasqManagedBackup> backups);
}
