/*
 * Builds option field descriptors on demand and caches them per status object. Get finds the
 * option's accessor and asks the registry for a list factory when the accessor exposes items,
 * otherwise for a single-value factory. GetBySection collects the non-null results of each
 * section's options.
 */
using System.Runtime.CompilerServices;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Rendering.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Rendering;

/// <summary>
/// Builds the descriptors of every section's options through the registry's factories and the
/// option accessor table, once per status.
/// </summary>
public sealed class EffectiveConfigDescriptorProvider(IEffectiveConfigRenderFragmentRegistry registry)
    : IEffectiveConfigDescriptorProvider, IApplicationSingleton
{
    /// <summary>
    /// Keyed by reference: the cache for a status is dropped once that status is collected, and two
    /// distinct but equal statuses each get their own cache.
    /// </summary>
    private readonly ConditionalWeakTable<DnsmasqServiceStatus, Dictionary<string, EffectiveConfigFieldDescriptor?>> _cache = new();

    public IReadOnlyDictionary<string, IReadOnlyList<EffectiveConfigFieldDescriptor>> GetBySection(
        DnsmasqServiceStatus status,
        IReadOnlyList<EffectiveConfigSections.SectionDef> sections) =>
        sections.ToDictionary(
            s => s.SectionId,
            s => (IReadOnlyList<EffectiveConfigFieldDescriptor>)s.OptionNames.Select(o => Get(status, s.SectionId, o)).OfType<EffectiveConfigFieldDescriptor>().ToList());

    public EffectiveConfigFieldDescriptor? Get(DnsmasqServiceStatus status, string sectionId, string optionName)
    {
        var descriptors = _cache.GetValue(status, _ => new());
        // Locking the per-status dictionary makes concurrent calls for one status build each
        // descriptor once, while different statuses do not block each other.
        lock (descriptors)
        {
            // This key is case-sensitive, unlike the session's keys.
            var key = sectionId + ":" + optionName;
            if (!descriptors.TryGetValue(key, out var descriptor))
                descriptors[key] = descriptor = Build(status, sectionId, optionName);
            return descriptor;
        }
    }

    private EffectiveConfigFieldDescriptor? Build(DnsmasqServiceStatus status, string sectionId, string optionName)
    {
        var accessor = EffectiveConfigOptionAccessors.Get(optionName);
        if (accessor is null)
            return null;
        if (accessor.GetItems is { } getItems)
            return registry.GetMultiDescriptorFactory(sectionId, optionName)(sectionId, optionName, status, getItems);
        return (EffectiveConfigFieldDescriptor)registry.GetDescriptorFactory(sectionId, optionName)(
            sectionId, optionName, status, accessor.GetValue, s => accessor.GetSource(s)!, null);
    }
}
