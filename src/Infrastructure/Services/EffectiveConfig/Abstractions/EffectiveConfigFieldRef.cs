namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;

/// <summary>
/// A field of the shared section, as the structured page editors name it.
/// </summary>
public sealed record EffectiveConfigFieldRef(string SectionId, string OptionName);
