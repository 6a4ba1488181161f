/*
 * Binds one option of one section to a status snapshot. The accessor delegates given at
 * construction are applied to that stored status on every call, so reads reflect that snapshot and
 * not a later one. Capability state is computed once, in the constructor. The integer and
 * multi-value descriptors derive from this class and pass their own accessors.
 */
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig.Abstractions;

namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

/// <summary>
/// One option of one section, read from a status through its accessors. An option the installed
/// dnsmasq was built without is capability-disabled, with the reason.
/// </summary>
public class EffectiveConfigFieldDescriptor : IEffectiveConfigFieldDescriptor
{
    /// <summary>
    /// Read by every accessor, so a newer status needs a new descriptor.
    /// </summary>
    private readonly DnsmasqServiceStatus _status;
    private readonly Func<DnsmasqServiceStatus, object?> _getValue;
    private readonly Func<DnsmasqServiceStatus, ConfigValueSource?> _getSource;
    /// <summary>
    /// Null for a single-value option; GetItems then returns null.
    /// </summary>
    private readonly Func<DnsmasqServiceStatus, IReadOnlyList<ValueWithSource>>? _getItems;
    private readonly EffectiveConfigSingleValueValidator? _validate;

    public EffectiveConfigFieldDescriptor(
        string sectionId,
        string optionName,
        DnsmasqServiceStatus status,
        Func<DnsmasqServiceStatus, object?> getValue,
        Func<DnsmasqServiceStatus, ConfigValueSource?> getSource,
        Func<DnsmasqServiceStatus, IReadOnlyList<ValueWithSource>>? getItems,
        EffectiveConfigSingleValueValidator? validate)
    {
        SectionId = sectionId;
        OptionName = optionName;
        _status = status;
        _getValue = getValue;
        _getSource = getSource;
        _getItems = getItems;
        _validate = validate;
        (IsCapabilityDisabled, CapabilityDisabledReason) = EffectiveConfigFeatureRequirements.GetCapabilityDisabled(optionName, status);
    }

    public string SectionId { get; }

    public string OptionName { get; }

    /// <summary>
    /// The multi-value descriptor overrides this to true.
    /// </summary>
    public virtual bool IsMultiValue => false;

    public bool IsCapabilityDisabled { get; }

    public string? CapabilityDisabledReason { get; }

    public object? GetValue() => _getValue(_status);

    /// <summary>The line the value comes from; null when no file sets it.</summary>
    public ConfigValueSource? GetSource() => _getSource(_status);

    public IReadOnlyList<ValueWithSource>? GetItems() => _getItems?.Invoke(_status);

    /// <summary>
    /// With no validator, every value passes and the result is null.
    /// </summary>
    public string? Validate(object? value) => _validate?.Invoke(value);

    /// <summary>
    /// The null-forgiving operator passes the result on unchanged, so a caller using the interface
    /// can still receive null when no file sets the value.
    /// </summary>
    ConfigValueSource IEffectiveConfigFieldDescriptor.GetSource() => GetSource()!;

    /// <summary>
    /// Through the interface, a missing item accessor reads as an empty list instead of null.
    /// </summary>
    IReadOnlyList<ValueWithSource> IEffectiveConfigFieldDescriptor.GetItems() => GetItems() ?? [];
}
