namespace DnsmasqWebUI.Models.Dhcp.Ui;

/// <summary>
/// Conflict markers associated with a merged host entry.
/// </summary>
public sealed record DhcpHostConflictInfo(
    bool DuplicateMac,
    bool DuplicateAddress,
    bool LeaseAddressMismatch,
    bool LeaseMacMismatch
);
