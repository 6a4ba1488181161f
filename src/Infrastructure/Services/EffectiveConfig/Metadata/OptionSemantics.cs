/*
 * Immutable record pairing an option name with its parser, write and validation behaviors.
 */
namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;

/// <summary>
/// StructuredValueType is optional and defaults to null when not supplied.
/// </summary>
public sealed record OptionSemantics(
    string OptionName,
    EffectiveConfigParserBehavior ParserBehavior,
    EffectiveConfigWriteBehavior WriteBehavior,
    OptionValidationSemantics Validation,
    Type? StructuredValueType = null);
