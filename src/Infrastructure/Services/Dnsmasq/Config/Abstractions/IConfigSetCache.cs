using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Config.Abstractions;

/// <summary>
/// dnsmasq's config as last read: the files in load order, the effective values and the file and
/// line each came from. Rebuilt after a watched file changes or after Invalidate.
/// </summary>
public interface IConfigSetCache
{
    ConfigSetSnapshot GetSnapshot();

    /// <summary>Makes the next GetSnapshot read the files again (after the app wrote them).</summary>
    void Invalidate();
}

/// <summary>
/// One reading of the config files.
/// </summary>
public sealed record ConfigSetSnapshot(DnsmasqConfigSet Set, EffectiveDnsmasqConfig Config, EffectiveConfigSources Sources);
