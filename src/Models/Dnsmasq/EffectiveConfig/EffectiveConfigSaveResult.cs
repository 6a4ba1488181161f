namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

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
