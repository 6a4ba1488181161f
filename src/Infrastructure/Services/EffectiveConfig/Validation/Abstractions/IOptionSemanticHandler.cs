using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;

/// <summary>
/// Option-specific extension of the semantic validation.
/// </summary>
public interface IOptionSemanticHandler : IApplicationMultiSingleton
{
    /// <summary>
    /// Several handlers can be registered; CanHandle tells whether this one's validate methods
    /// apply to an option.
    /// </summary>
    bool CanHandle(string optionName);

    /// <summary>
    /// Additional validation for single values.
    /// </summary>
    string? ValidateSingle(object? value);

    /// <summary>
    /// Additional validation for multi-value items.
    /// </summary>
    string? ValidateMultiItem(string value);
}
