/*
 * Picks the section definitions a page context shows. Hosts, Dhcp, DnsRecords and Filters each map
 * to one section (Filters to the resolver section), and any other context gets the full list.
 */
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;

/// <summary>
/// The sections each page shows: every section on the dnsmasq page, its own section elsewhere.
/// </summary>
public static class EffectiveConfigViews
{
    public static IReadOnlyList<EffectiveConfigSections.SectionDef> GetViewsForContext(EffectiveConfigContext context)
    {
        var sectionId = context switch
        {
            EffectiveConfigContext.Hosts => EffectiveConfigSections.SectionHosts,
            EffectiveConfigContext.Dhcp => EffectiveConfigSections.SectionDhcp,
            EffectiveConfigContext.DnsRecords => EffectiveConfigSections.SectionDnsRecords,
            EffectiveConfigContext.Filters => EffectiveConfigSections.SectionResolver,
            _ => null
        };
        // A mapped id that is missing from Sections gives an empty list, not the full one.
        return sectionId is null
            ? EffectiveConfigSections.Sections
            : EffectiveConfigSections.Sections.Where(s => s.SectionId == sectionId).ToList();
    }
}
