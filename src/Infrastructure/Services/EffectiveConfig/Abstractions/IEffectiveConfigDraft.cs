using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.Hosts;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;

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
