using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;

/// <summary>
/// Central semantic validator for config options (multi-value items & single values);
/// applies rules derived from <see cref="OptionValidationSemantics"/>.
/// </summary>
public interface IOptionSemanticValidator : IApplicationSingleton
{
    /// <summary>
    /// Single values arrive untyped; which checks run comes from the semantics argument.
    /// </summary>
    string? ValidateSingle(string optionName, object? value, OptionValidationSemantics semantics);

    /// <summary>
    /// Checks one item, not the whole list.
    /// </summary>
    string? ValidateMultiItem(string optionName, string? value, OptionValidationSemantics semantics);
}
