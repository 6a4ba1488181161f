/*
 * Delegate type that builds a field descriptor for one option from status, with accessors for its
 * value and source plus an optional item-list accessor.
 */
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq;

namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig.Abstractions;

public delegate IEffectiveConfigFieldDescriptor EffectiveConfigDescriptorFactory(
    string sectionId,
    string optionName,
    DnsmasqServiceStatus status,
    Func<DnsmasqServiceStatus, object?> getValue,
    Func<DnsmasqServiceStatus, ConfigValueSource> getSource,
    Func<DnsmasqServiceStatus, IReadOnlyList<ValueWithSource>>? getItems);
