/*
 * Delegate type that builds a multi-value descriptor from status and a required sourced-items
 * accessor.
 */
namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig.Abstractions;

public delegate EffectiveMultiValueConfigFieldDescriptor EffectiveConfigMultiDescriptorFactory(
    string sectionId,
    string optionName,
    DnsmasqServiceStatus status,
    Func<DnsmasqServiceStatus, IReadOnlyList<ValueWithSource>> getItems);
