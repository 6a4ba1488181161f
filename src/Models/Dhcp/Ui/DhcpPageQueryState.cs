namespace DnsmasqWebUI.Models.Dhcp.Ui;

/// <summary>
/// View-state object for the DHCP page controls: filtering, sorting, and search.
/// </summary>
public sealed record DhcpPageQueryState(
    string Search,
    string SourcePathFilter,
    DhcpHostSortMode Sort,
    bool Descending
);
