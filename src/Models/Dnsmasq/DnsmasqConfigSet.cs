using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Models.Dnsmasq;

/// <summary>
/// The config files dnsmasq loads, in its load order.
/// </summary>
public sealed record DnsmasqConfigSet(IReadOnlyList<DnsmasqConfigSetEntry> Files);

/// <summary>
/// One loaded file: how it was reached (main, conf-file, conf-dir) and whether it is the file
/// this app writes.
/// </summary>
public sealed record DnsmasqConfigSetEntry(string Path, DnsmasqConfFileSource Source, bool IsManaged);
