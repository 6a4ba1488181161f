/*
 * Filters the hosts page rows by the query and makes one group per source kind and path. Groups
 * sort by the numeric value of their source kind, then by path with ordinal comparison, and each
 * group's rows sort by line number.
 */
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Hosts.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Hosts;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Hosts;

/// <summary>
/// Keeps the rows that match the query and groups them per file: managed first, then
/// /etc/hosts, the addn-hosts files and the hostsdir files; rows in line order.
/// </summary>
public sealed class HostsPageProjectionService : IHostsPageProjectionService, IApplicationSingleton
{
    public IReadOnlyList<HostsPageGroup> BuildGroups(IReadOnlyList<HostsPageRow> rows, HostsPageQueryState query)
    {
        // A row matches the search when its address, path, inline comment, any name or any
        // effective name contains the text, ignoring case. A blank search matches all rows.
        var search = query.Search.Trim();
        // A group is active when any of its rows is, and it shows the first non-null unavailable
        // reason among its rows. Only Managed groups mark their source as editable.
        return rows
            .Where(r => (query.Kind is null || r.SourceKind == query.Kind)
                && (!query.HideReadOnly || r.IsEditable)
                && (query.SourcePathFilter is null || string.Equals(r.SourcePath, query.SourcePathFilter, StringComparison.OrdinalIgnoreCase))
                && (search.Length == 0 || new[] { r.Address, r.SourcePath, r.InlineComment ?? "" }.Concat(r.Names).Concat(r.EffectiveNames)
                    .Any(t => t.Contains(search, StringComparison.OrdinalIgnoreCase))))
            .GroupBy(r => (r.SourceKind, r.SourcePath))
            .Select(g => new HostsPageGroup(
                Key: $"{g.Key.SourceKind}:{g.Key.SourcePath}",
                Title: Title(g.Key.SourceKind),
                Subtitle: g.Key.SourcePath,
                SourceKind: g.Key.SourceKind,
                IsActive: g.Any(r => r.IsActive),
                IsSourceEditable: g.Key.SourceKind == HostsRowSourceKind.Managed,
                UnavailableReason: g.Select(r => r.UnavailableReason).FirstOrDefault(u => u is not null),
                SortOrder: (int)g.Key.SourceKind,
                Rows: g.OrderBy(r => r.LineNumber).ToList(),
                IsEmptyPlaceholder: false))
            .OrderBy(g => g.SortOrder)
            .ThenBy(g => g.Subtitle, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Any kind other than the three named ones is titled as the hostsdir folder.
    /// </summary>
    private static string Title(HostsRowSourceKind kind) => kind switch
    {
        HostsRowSourceKind.Managed => "Managed hosts",
        HostsRowSourceKind.SystemHosts => "System hosts",
        HostsRowSourceKind.AddnHosts => "Additional hosts (addn-hosts)",
        _ => "Hosts folder (hostsdir)"
    };
}
