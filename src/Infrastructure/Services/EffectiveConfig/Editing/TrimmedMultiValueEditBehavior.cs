using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Editing.Abstractions;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Editing;

/// <summary>
/// List items are trimmed, and an item already in the list is refused.
/// </summary>
public sealed class TrimmedMultiValueEditBehavior : IMultiValueEditBehavior
{
    public static readonly TrimmedMultiValueEditBehavior Instance = new();

    public bool AllowDuplicates => false;

    public string? Normalize(string raw) => raw.Trim();
}
