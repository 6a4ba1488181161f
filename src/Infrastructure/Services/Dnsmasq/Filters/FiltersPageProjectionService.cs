/*
 * Builds the filters page's rule rows from each option of the category map, summarizes each value
 * in plain words and groups the matching rows by category. BuildGroups projects each option's
 * saved and draft values into occurrences and turns each into a row. It then applies the query
 * filters and groups the result. Summarize parses the "/domains/target" form several options share
 * and picks a wording by rule kind.
 */
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.Filters;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Filters.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.Filters;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Filters;

/// <summary>
/// One row per value of each resolver list option, with the line it was read from (none for a
/// value only in the draft), a plain-language summary, and one group per category.
/// </summary>
public sealed class FiltersPageProjectionService : IFiltersPageProjectionService, IApplicationSingleton
{
    /// <summary>
    /// An option without an accessor or item getter is projected against no saved items.
    /// </summary>
    public IReadOnlyList<ConfigValueOccurrence> ProjectOccurrences(DnsmasqServiceStatus status, string optionName, IReadOnlyList<string> currentValues) =>
        ConfigValueOccurrence.Project(optionName, EffectiveConfigOptionAccessors.Get(optionName)?.GetItems?.Invoke(status) ?? [], currentValues);

    public IReadOnlyList<FilterPolicyGroup> BuildGroups(DnsmasqServiceStatus status, FilterPolicyQueryState query, Func<string, IReadOnlyList<string>> getEffectiveValues)
    {
        var search = query.Search.Trim();
        var rows = FilterPolicyCategoryMap.Options.SelectMany(o => ProjectOccurrences(status, o.OptionName, getEffectiveValues(o.OptionName)).Select(occ =>
        {
            // A value without a source line uses the managed file path, with that file's bare name
            // as its label. Others are labelled file:line.
            var path = occ.Source?.FilePath ?? status.ManagedFilePath;
            return new FilterPolicyRow(o.Kind, o.Category, o.OptionName, o.Title, Summarize(o.Kind, occ.Value), occ.Value, occ.OccurrenceId,
                path, occ.Source is null ? Path.GetFileName(path) : $"{occ.Source.FileName}:{occ.Source.LineNumber}", occ.Source, occ.IsDraftOnly,
                occ.Source?.IsReadOnly != true);
        }));
        // A null Category, path filter or Editable lets every row through on that condition.
        // Groups come out in the order their first matching row appears, which follows the
        // category map. A category with no matching row gets no group.
        return rows
            .Where(r => (query.Category is null || r.Category == query.Category)
                && (query.SourcePathFilter is null || string.Equals(r.SourcePath, query.SourcePathFilter, StringComparison.OrdinalIgnoreCase))
                && (query.Editable is null || r.IsEditable == query.Editable)
                && (search.Length == 0 || new[] { r.Summary, r.RawValue, r.OptionName, r.SourcePath, r.SourceLabel }
                    .Any(t => t?.Contains(search, StringComparison.OrdinalIgnoreCase) == true)))
            .GroupBy(r => r.Category)
            .Select(g => new FilterPolicyGroup(g.Key, g.ToList()))
            .ToList();
    }

    private static string Summarize(FilterPolicyKind kind, string value)
    {
        var v = value.Trim();
        var slash = v.LastIndexOf('/');
        var domains = v.StartsWith('/') && slash > 0 ? v[1..slash].Replace("/", ", ") : "";
        var target = v.StartsWith('/') && slash > 0 ? v[(slash + 1)..] : v;
        // For Address, "#" as the domains means every name, "#" as the target is a null address,
        // and an empty target means NXDOMAIN. A Server rule with domains but no target answers
        // locally. Kinds without their own arm fall to the connmark wording.
        return kind switch
        {
            FilterPolicyKind.Address => $"{(domains == "#" ? "Every name" : domains)} → " + (target switch { "#" => "null address (blocked)", "" => "NXDOMAIN", _ => target }),
            FilterPolicyKind.Server when domains.Length > 0 => target.Length == 0 ? $"Answer {domains} locally only" : $"Send {domains} to {target}",
            FilterPolicyKind.Server => $"Upstream server {v}",
            FilterPolicyKind.RevServer => $"Reverse lookups for {v.Replace(",", " go to ")}",
            FilterPolicyKind.Local => $"Answer {(domains.Length > 0 ? domains : "unqualified names")} locally only",
            FilterPolicyKind.RebindDomainOk => $"Allow private answers for {v.Trim('/').Replace("/", ", ")}",
            FilterPolicyKind.BogusNxdomain => $"Answers with {v} become NXDOMAIN",
            FilterPolicyKind.IgnoreAddress => $"Ignore answers with {v}",
            FilterPolicyKind.FilterRr => $"Filter {string.Join(", ", FilterRrRuleFields.Parse(v).RecordTypes)} records",
            FilterPolicyKind.Alias => AliasRuleFields.Parse(v) is { IsRaw: false } alias ? $"Rewrite {alias.Left} to {alias.Right}" : v,
            FilterPolicyKind.Ipset or FilterPolicyKind.Nftset => domains.Length > 0 ? $"Add addresses of {domains} to {target}" : v,
            _ => ConnmarkAllowlistRuleFields.Parse(v) is { IsRaw: false } mark ? $"Allow {mark.Domain} for connmark {mark.Mark}" : $"Connmark {v}"
        };
    }
}
