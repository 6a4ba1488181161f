namespace DnsmasqWebUI.Models.Dhcp.Ui;

/// <summary>
/// One rendered row on the DHCP page.
/// </summary>
public sealed record DhcpHostPageRow(
    int EffectiveIndex,
    string ValueString,
    string RowKey,
    string OccurrenceId,
    DhcpSourceKind SourceKind,
    string SourcePath,
    bool IsDraftOnly,
    bool IsEditable,
    bool IsActive,
    DhcpHostEntry Entry,
    DhcpHostConflictInfo? Conflict,
    LeaseEntry? LinkedLease,
    bool MatchesManagedStatic
);
