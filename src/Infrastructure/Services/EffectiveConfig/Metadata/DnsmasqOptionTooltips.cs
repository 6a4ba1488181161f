namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;

/// <summary>
/// The description dnsmasq --help gives an option; null when it has none.
/// </summary>
public static class DnsmasqOptionTooltips
{
    public static string? Get(string optionName) => DnsmasqOptionHelp.Find(optionName)?.Description;
}
