namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

/// <summary>
/// A whole-number option with its allowed range and how the view shows it.
/// </summary>
public class EffectiveIntegerConfigFieldDescriptor(
    string sectionId,
    string optionName,
    DnsmasqServiceStatus status,
    Func<DnsmasqServiceStatus, object?> getValue,
    Func<DnsmasqServiceStatus, ConfigValueSource?> getSource,
    EffectiveConfigSingleValueValidator? validate,
    int? min,
    int? max,
    string? unit)
    : EffectiveConfigFieldDescriptor(sectionId, optionName, status, getValue, getSource, null, validate)
{
    public int? Min { get; } = min;
    public int? Max { get; } = max;
    public int? DefaultValue { get; init; }
    public string? Unit { get; } = unit;
    public string? ViewSuffix { get; init; }
}
