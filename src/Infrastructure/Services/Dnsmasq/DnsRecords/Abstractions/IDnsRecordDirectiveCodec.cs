using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;

/// <summary>
/// Reads and writes the value of one DNS record option (the text after "option=").
/// </summary>
public interface IDnsRecordDirectiveCodec : IApplicationMultiSingleton
{
    string OptionName { get; }

    DnsRecordFamily Family { get; }

    /// <summary>Never throws: a value that does not fit keeps its raw text as the summary.</summary>
    DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption);

    string Serialize(DnsRecordRow row);
}

/// <summary>
/// The codec of each DNS record option.
/// </summary>
public interface IDnsRecordDirectiveCodecProvider
{
    IDnsRecordDirectiveCodec Get(string optionName);
}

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
