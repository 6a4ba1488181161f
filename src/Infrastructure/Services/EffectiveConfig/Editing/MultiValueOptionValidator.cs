using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Editing;

/// <summary>
/// Checks one item of a repeatable option by the option's validation semantics.
/// </summary>
public sealed class MultiValueOptionValidator(string optionName, OptionValidationSemantics semantics, IOptionSemanticValidator validator)
    : IMultiValueOptionValidator
{
    public string? ValidateItem(string? normalized, IReadOnlyList<string> current, int? editIndex = null) =>
        validator.ValidateMultiItem(optionName, normalized, semantics);
}
