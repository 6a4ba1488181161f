using System.Globalization;

namespace DnsmasqWebUI.Models.Dhcp;

/// <summary>
/// One line of dnsmasq's lease file: "expiry mac address hostname client-id", where expiry is a
/// Unix time (0 for a lease that never expires) and "*" means no host name or client id.
/// </summary>
public sealed record LeaseEntry(DateTimeOffset? Expires, string MacAddress, string IpAddress, string? HostName, string? ClientId)
{
    /// <summary>Null for a line that is not a lease (e.g. the "duid" line of DHCPv6).</summary>
    public static LeaseEntry? Parse(string line)
    {
        var f = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (f.Length < 4 || !long.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var expiry))
            return null;
        string? Value(int i) => f.Length > i && f[i] != "*" ? f[i] : null;
        return new LeaseEntry(expiry == 0 ? null : DateTimeOffset.FromUnixTimeSeconds(expiry), f[1], f[2], Value(3), Value(4));
    }
}
