using DnsmasqWebUI.Models.DnsRecords;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;

/// <summary>
/// The codec of each DNS record option.
/// </summary>
public interface IDnsRecordDirectiveCodecProvider
{
    IDnsRecordDirectiveCodec Get(string optionName);
}
