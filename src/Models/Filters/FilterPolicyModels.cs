using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Models.Filters;

/// <summary>The resolver option a rule is a line of.</summary>
public enum FilterPolicyKind
{
    Address,
    Server,
    RevServer,
    Local,
    RebindDomainOk,
    BogusNxdomain,
    IgnoreAddress,
    FilterRr,
    Alias,
    Ipset,
    Nftset,
    ConnmarkAllowlist
}

/// <summary>
/// One rule line: its option, plain-language summary, raw value and where it comes from.
/// </summary>
public sealed record FilterPolicyRow(
    FilterPolicyKind Kind,
    FilterPolicyCategory Category,
    string OptionName,
    string Title,
    string Summary,
    string RawValue,
    string OccurrenceId,
    string? SourcePath,
    string? SourceLabel,
    ConfigValueSource? Source,
    bool IsDraftOnly,
    bool IsEditable);

/// <summary>The rules of one category.</summary>
public sealed record FilterPolicyGroup(FilterPolicyCategory Category, IReadOnlyList<FilterPolicyRow> Rows);

/// <summary>The filters of the rules tables; Editable true keeps editable rules, false read-only ones.</summary>
public sealed record FilterPolicyQueryState(string Search, FilterPolicyCategory? Category, string? SourcePathFilter, bool? Editable);
