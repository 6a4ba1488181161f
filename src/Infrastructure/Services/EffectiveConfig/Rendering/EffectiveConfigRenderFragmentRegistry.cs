/*
 * Chooses, for each option, the Blazor component that displays it and builds the option's
 * descriptor together with its validation. Single-value displays are chosen by the option name
 * first, then by membership in the integer table, then by the write behaviour (Flag or
 * KeyOnlyOrValue); null means the caller uses its default row. A list display exists only for
 * "domain". The descriptor factories give integer options a range-checked integer descriptor, and
 * give other single options the semantic validator only when special semantics exist. List options
 * always get a per-item validator, falling back to Complex semantics.
 */
using DnsmasqWebUI.Components.EffectiveConfig.CustomDisplays;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Editing;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Rendering.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig.Abstractions;
using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Rendering;

/// <summary>
/// Maps each option to its display (flags, numbers, key-or-value, the special ones and the
/// guided domain list; null leaves the plain text or list row) and builds its descriptor with
/// the option's validation.
/// </summary>
public sealed class EffectiveConfigRenderFragmentRegistry(IOptionSemanticValidator semanticValidator) : IEffectiveConfigRenderFragmentRegistry
{
    /// <summary>The whole-number options with their range and unit.</summary>
    private static readonly IReadOnlyDictionary<string, (int Min, int Max, string? Unit)> Integers = new Dictionary<string, (int, int, string?)>
    {
        // Ranges are inclusive on both ends: "port" accepts 0 to 65535, and "edns-packet-max"
        // starts at 512.
        ["port"] = (0, 65535, null),
        ["query-port"] = (0, 65535, null),
        ["min-port"] = (0, 65535, null),
        ["max-port"] = (0, 65535, null),
        ["port-limit"] = (0, 65535, null),
        ["edns-packet-max"] = (512, 65535, " bytes"),
        ["cache-size"] = (0, int.MaxValue, " names"),
        ["dns-forward-max"] = (1, int.MaxValue, null),
        ["dhcp-lease-max"] = (1, int.MaxValue, null),
        ["local-ttl"] = (0, int.MaxValue, " s"),
        ["auth-ttl"] = (0, int.MaxValue, " s"),
        ["neg-ttl"] = (0, int.MaxValue, " s"),
        ["max-ttl"] = (0, int.MaxValue, " s"),
        ["max-cache-ttl"] = (0, int.MaxValue, " s"),
        ["min-cache-ttl"] = (0, int.MaxValue, " s"),
        ["dhcp-ttl"] = (0, int.MaxValue, " s")
    };

    public RenderFragment<EffectiveConfigFieldDescriptor>? BuildFieldComponentFragment(string sectionId, string optionName) =>
        BuildFieldComponentFragment(sectionId, optionName, default);

    public RenderFragment<EffectiveConfigFieldDescriptor>? BuildFieldComponentFragment(string sectionId, string optionName, EventCallback<object?> onValueChanged)
    {
        // Order matters here: "port" is also in Integers, but it matches PortValueDisplay first
        // and never gets IntegerValueDisplay.
        var display = optionName switch
        {
            "port" => typeof(PortValueDisplay),
            "log-queries" => typeof(LogQueriesDisplay),
            "local-service" => typeof(LocalServiceDisplay),
            "do-0x20-encode" => typeof(Do0x20EncodeDisplay),
            _ when Integers.ContainsKey(optionName) => typeof(IntegerValueDisplay),
            _ => EffectiveConfigWriteSemantics.GetBehavior(optionName) switch
            {
                EffectiveConfigWriteBehavior.Flag => typeof(FlagValueDisplay),
                EffectiveConfigWriteBehavior.KeyOnlyOrValue => typeof(KeyOnlyOrValueDisplay),
                _ => null
            }
        };
        if (display is null)
            return null;
        // The chosen type is captured once, and the sequence numbers stay constant across renders,
        // as the render tree builder expects.
        return descriptor => builder =>
        {
            builder.OpenComponent(0, display);
            builder.AddComponentParameter(1, nameof(EffectiveConfigValueDisplayBase.Descriptor), descriptor);
            builder.AddComponentParameter(2, nameof(EffectiveConfigValueDisplayBase.ValueChanged), onValueChanged);
            builder.CloseComponent();
        };
    }

    public RenderFragment<EffectiveConfigMultiDisplayContext>? BuildMultiFieldComponentFragment(
        string sectionId,
        string optionName,
        EventCallback<IReadOnlyList<string>?> onValuesChanged)
    {
        // Exact, case-sensitive match, so every other list option gets the default list row.
        if (optionName != "domain")
            return null;
        return context => builder =>
        {
            builder.OpenComponent<DomainMultiValueDisplay>(0);
            builder.AddComponentParameter(1, nameof(DomainMultiValueDisplay.Context), context);
            builder.AddComponentParameter(2, nameof(DomainMultiValueDisplay.ValuesChanged), onValuesChanged);
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// The returned factory ignores this method's arguments and uses the section and option passed
    /// when it is called.
    /// </summary>
    public EffectiveConfigDescriptorFactory GetDescriptorFactory(string sectionId, string optionName) =>
        (section, option, status, getValue, getSource, _) => Integers.TryGetValue(option, out var range)
            ? new EffectiveIntegerConfigFieldDescriptor(section, option, status, getValue, getSource, value => ValidateInteger(option, value, range.Min, range.Max), range.Min, range.Max, range.Unit)
            : new EffectiveConfigFieldDescriptor(section, option, status, getValue, getSource, null,
                Semantics(option) is { } semantics ? value => semanticValidator.ValidateSingle(option, value, semantics) : null);

    public EffectiveConfigMultiDescriptorFactory GetMultiDescriptorFactory(string sectionId, string optionName) =>
        (section, option, status, getItems) =>
        {
            // Options without special semantics are checked as Complex.
            var semantics = Semantics(option) ?? new OptionValidationSemantics(OptionValidationKind.Complex);
            var validator = new MultiValueOptionValidator(option, semantics, semanticValidator);
            return new EffectiveMultiValueConfigFieldDescriptor(section, option, status, getItems,
                value => (value as IEnumerable<string>)?.Select(item => validator.ValidateItem(item, [])).FirstOrDefault(e => e is not null),
                TrimmedMultiValueEditBehavior.Instance, validator);
        };

    private static OptionValidationSemantics? Semantics(string optionName) =>
        EffectiveConfigSpecialOptionSemantics.TryGetSemantics(optionName)?.Validation;

    /// <summary>Null (unset) is allowed; anything else must be a whole number in range.</summary>
    private static string? ValidateInteger(string optionName, object? value, int min, int max) => value switch
    {
        null => null,
        int n when n >= min && n <= max => null,
        int => $"{optionName} must be from {min} to {max}.",
        _ => $"{optionName} must be a whole number."
    };
}
