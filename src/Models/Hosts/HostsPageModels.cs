namespace DnsmasqWebUI.Models.Hosts;

/// <summary>
/// One hosts entry as the table shows it; EffectiveNames adds the names expand-hosts makes.
/// </summary>
public sealed record HostsPageRow(
    string Id,
    HostsRowSourceKind SourceKind,
    string SourcePath,
    bool IsActive,
    bool IsEditable,
    string? UnavailableReason,
    string Address,
    IReadOnlyList<string> Names,
    IReadOnlyList<string> EffectiveNames,
    bool IsComment,
    int LineNumber,
    string? InlineComment);

/// <summary>
/// The rows of one hosts file.
/// </summary>
public sealed record HostsPageGroup(
    string Key,
    string Title,
    string? Subtitle,
    HostsRowSourceKind SourceKind,
    bool IsActive,
    bool IsSourceEditable,
    string? UnavailableReason,
    int SortOrder,
    IReadOnlyList<HostsPageRow> Rows,
    bool IsEmptyPlaceholder);

/// <summary>
/// The search and filters of the hosts table.
/// </summary>
public sealed record HostsPageQueryState(
    string Search,
    HostsGroupingMode Grouping,
    HostsSortMode Sort,
    bool HideReadOnly,
    HostsRowSourceKind? Kind,
    string? SourcePathFilter);

/// <summary>
/// The file filter of the hosts table.
/// </summary>
public sealed class HostsFileFilterBuilder(IReadOnlyList<HostsPageRow> rows, string? managedHostsFilePath)
    : Ui.SourceFileFilterBuilder(rows.Select(r => r.SourcePath), managedHostsFilePath, "All hosts files");
