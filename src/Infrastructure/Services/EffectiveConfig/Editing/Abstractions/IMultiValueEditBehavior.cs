namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Editing.Abstractions;

/// <summary>
/// How the list editor treats a typed item of a repeatable option.
/// </summary>
public interface IMultiValueEditBehavior
{
    bool AllowDuplicates { get; }

    /// <summary>The value to store; null keeps the trimmed input.</summary>
    string? Normalize(string raw);
}
