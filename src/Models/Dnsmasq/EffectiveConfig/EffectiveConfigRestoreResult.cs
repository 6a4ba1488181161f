namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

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
