/*
 * Indexes the registered record codecs by option name once, at construction. It returns the codec
 * for a name, or throws InvalidOperationException when none matches.
 */
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.DnsRecords;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

/// <summary>
/// Finds the codec of a DNS record option.
/// </summary>
public sealed class DnsRecordDirectiveCodecProvider(IEnumerable<IDnsRecordDirectiveCodec> codecs)
    : IDnsRecordDirectiveCodecProvider, IApplicationSingleton
{
    /// <summary>
    /// ToDictionary throws if two codecs share an option name, and lookups are case-sensitive.
    /// </summary>
    private readonly IReadOnlyDictionary<string, IDnsRecordDirectiveCodec> _byOption =
        codecs.ToDictionary(c => c.OptionName, StringComparer.Ordinal);

    public IDnsRecordDirectiveCodec Get(string optionName) =>
        _byOption.TryGetValue(optionName, out var codec) ? codec : throw new InvalidOperationException("No DNS record codec for " + optionName);
}
