namespace DnsmasqWebUI.Models.Config;

/// <summary>
/// Category of a line in <c>dnsmasq.conf</c>.
/// </summary>
public enum DnsmasqConfLineKind
{
    /// <summary>
    /// Empty or whitespace-only line.
    /// </summary>
    Blank,

    /// <summary>
    /// Comment starting with <c>#</c>.
    /// </summary>
    Comment,

    /// <summary>
    /// A directive starting with <c>addn-hosts</c>.
    /// </summary>
    AddnHosts,

    /// <summary>
    /// A directive starting with <c>dhcp-host</c>.
    /// </summary>
    DhcpHost,

    /// <summary>
    /// Any other content (e.g., <c>server=</c>).
    /// </summary>
    Other
}
