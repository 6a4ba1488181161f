using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.Hosts;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;

/// <summary>
/// The descriptors of each section's options for one status.
/// </summary>
public interface IEffectiveConfigDescriptorProvider
{
    IReadOnlyDictionary<string, IReadOnlyList<EffectiveConfigFieldDescriptor>> GetBySection(
        DnsmasqServiceStatus status,
        IReadOnlyList<Metadata.EffectiveConfigSections.SectionDef> sections);

    /// <summary>The descriptor of one option, or null for an option the app does not read.</summary>
    EffectiveConfigFieldDescriptor? Get(DnsmasqServiceStatus status, string sectionId, string optionName);
}
