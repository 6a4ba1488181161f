using DnsmasqWebUI.Models.Hosts;

namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

/// <summary>
/// A problem with one option's value (SectionId and OptionName name the field).
/// </summary>
public sealed record FieldIssue(string SectionId, string OptionName, FieldIssueSeverity Severity, string Message);

/// <summary>
/// One pending edit of the draft: an option value or the managed hosts file.
/// </summary>
public abstract record PendingDnsmasqChange;

/// <summary>
/// A new value for one option. OldValue is the value on disk; a multi-value option's NewValue is
/// its whole list, read-only items included. CurrentSourceFilePath is the file the old value
/// came from.
/// </summary>
public sealed record PendingOptionChange(
    string SectionId,
    string OptionName,
    object? OldValue,
    object? NewValue,
    string? CurrentSourceFilePath) : PendingDnsmasqChange;

/// <summary>
/// The new content of the managed hosts file, with the entries it had when editing began.
/// </summary>
public sealed record PendingManagedHostsChange(
    IReadOnlyList<HostEntry> OldEntries,
    IReadOnlyList<HostEntry> NewEntries,
    string ManagedHostsFilePath) : PendingDnsmasqChange;

/// <summary>
/// A field's committed edit, as the field display reports it.
/// </summary>
public sealed record EffectiveConfigEditCommittedArgs(
    string SectionId,
    string OptionName,
    object? OldValue,
    object? NewValue,
    string? SourceFilePath);

/// <summary>
/// A copy of a managed file taken before it was written.
/// </summary>
public sealed record DnsmasqManagedBackup(string TargetPath, string BackupPath, DnsmasqManagedTargetKind Kind);
