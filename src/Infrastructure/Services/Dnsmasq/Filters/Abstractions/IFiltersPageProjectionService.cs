using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.Filters;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Filters.Abstractions;

/// <summary>
/// The resolver rules of the filters page, grouped by category.
/// </summary>
public interface IFiltersPageProjectionService
{
    /// <summary>The rules of every resolver list option, from the draft-aware lists, filtered by the query.</summary>
    IReadOnlyList<FilterPolicyGroup> BuildGroups(DnsmasqServiceStatus status, FilterPolicyQueryState query, Func<string, IReadOnlyList<string>> getEffectiveValues);

    IReadOnlyList<ConfigValueOccurrence> ProjectOccurrences(DnsmasqServiceStatus status, string optionName, IReadOnlyList<string> currentValues);
}
