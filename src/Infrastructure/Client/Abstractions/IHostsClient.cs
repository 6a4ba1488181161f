using DnsmasqWebUI.Models.Hosts;

namespace DnsmasqWebUI.Infrastructure.Client.Abstractions;

/// <summary>
/// Reads the hosts files dnsmasq loads.
/// </summary>
public interface IHostsClient
{
    /// <summary>The entries of the managed hosts file; none when it does not exist.</summary>
    Task<IReadOnlyList<HostEntry>> GetHostsAsync();

    /// <summary>The read-only rows of /etc/hosts, the addn-hosts files and the hostsdir files.</summary>
    Task<IReadOnlyList<HostsPageRow>> GetUnifiedRowsAsync(bool expandHosts, bool noHosts, string managedHostsFilePath);
}
