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

/// <summary>
/// Outcome of a save: written (Saved), checked by dnsmasq --test (IsValidateFailed) and reloaded
/// (Restarted). An exit code of -1 means that command did not run.
/// </summary>
public sealed record EffectiveConfigSaveResult
{
    public bool Saved { get; init; }
    public bool IsValidateFailed { get; init; }
    public bool Restarted { get; init; }
    public string? UserMessage { get; init; }
    public IReadOnlyList<DnsmasqManagedBackup> Backups { get; init; } = [];
    public int ValidationExitCode { get; init; } = -1;
    public string? ValidationStdOut { get; init; }
    public string? ValidationStdErr { get; init; }
    public int RestartExitCode { get; init; } = -1;
    public string? RestartStdOut { get; init; }
    public string? RestartStdErr { get; init; }
}

/// <summary>
/// Outcome of putting the backups back and reloading.
/// </summary>
public sealed record EffectiveConfigRestoreResult
{
    public bool Restored { get; init; }
    public bool Restarted { get; init; }
    public string? UserMessage { get; init; }
    public int RestartExitCode { get; init; } = -1;
    public string? RestartStdErr { get; init; }
}
