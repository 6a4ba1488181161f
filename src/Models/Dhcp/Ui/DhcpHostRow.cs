#nullable enable

namespace DnsmasqWebUI.Models.Dhcp.Ui;

/// <summary>
/// How rows are ordered in the DHCP hosts UI.
/// </summary>
public enum DhcpHostSortMode
{
    /// <summary>
    /// Zero is the default, so an unset sort mode orders by line number.
    /// </summary>
    LineNumber = 0,
    Mac = 1,
    Address = 2,
    Name = 3
}

/// <summary>
/// Provenance of a DHCP static row in the read-only UI (managed line vs. tokens from existing files).
/// </summary>
public enum DhcpSourceKind
{
    /// <summary>
    /// Managed is zero and the default source kind.
    /// </summary>
    Managed = 0,
    MainConfig = 1,
    DhcpHostsFile = 2,
    DhcpHostsDir = 3,
    OtherIncluded = 4
}
