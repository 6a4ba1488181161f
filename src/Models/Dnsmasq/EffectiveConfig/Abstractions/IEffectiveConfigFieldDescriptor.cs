/*
 * Interface exposing an option's identity, value, source and items, plus a Validate check
 * returning an optional message.
 */
namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig.Abstractions;

public interface IEffectiveConfigFieldDescriptor
{
    string SectionId { get; }

    string OptionName { get; }

    bool IsMultiValue { get; }

    object? GetValue();

    ConfigValueSource GetSource();

    IReadOnlyList<ValueWithSource> GetItems();

    string? Validate(object? value);
}
