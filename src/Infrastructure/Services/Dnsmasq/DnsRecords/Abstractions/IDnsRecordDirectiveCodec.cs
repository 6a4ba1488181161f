using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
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
