namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;

/// <summary>
/// The argument form dnsmasq --help gives an option (e.g. "&lt;integer&gt;"), as an input
/// placeholder; null when it takes none.
/// </summary>
public static class DnsmasqOptionPlaceholders
{
    public static string? Get(string optionName) => DnsmasqOptionHelp.Find(optionName)?.Argument;
}
