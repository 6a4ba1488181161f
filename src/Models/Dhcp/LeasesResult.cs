using System.Collections.Generic;

namespace DnsmasqWebUI.Models.Dhcp
{
    /// <summary>
    /// Application-facing result for lease retrieval attempts.
    /// </summary>
    public record LeasesResult(
        bool Available,
        IReadOnlyList<LeaseEntry> Entries,
        string Message
    );
}
