using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;

/// <summary>
/// The rows of the DNS records page, and their filtering.
/// </summary>
public interface IDnsRecordsPageProjectionService
{
    /// <summary>One row per value of every record option, from the draft-aware lists.</summary>
    IReadOnlyList<DnsRecordRow> BuildRows(DnsmasqServiceStatus status, Func<string, IReadOnlyList<string>> getEffectiveValues);

    IReadOnlyList<DnsRecordRow> FilterRows(IReadOnlyList<DnsRecordRow> rows, DnsRecordsQueryState query);

    IReadOnlyList<ConfigValueOccurrence> ProjectOccurrences(DnsmasqServiceStatus status, string optionName, IReadOnlyList<string> currentValues);
}
