using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Models.Dnsmasq;

/// <summary>
/// What every page starts from: the configured paths and whether they exist, the config files
/// in dnsmasq's load order with the effective values and their sources, the installed dnsmasq's
/// version and compile options, and the service state.
/// </summary>
public sealed record DnsmasqServiceStatus
{
    /// <summary>The oldest dnsmasq whose options this UI knows.</summary>
    public const string MinimumVersion = "2.80";

    public string? MainConfigPath { get; init; }
    public bool MainConfigPathExists { get; init; }
    public string? ManagedFilePath { get; init; }
    public bool ManagedFilePathExists { get; init; }
    public string? ManagedHostsFilePath { get; init; }
    public IReadOnlyList<DnsmasqConfigSetEntry>? ConfigFiles { get; init; }
    public EffectiveDnsmasqConfig? EffectiveConfig { get; init; }
    public EffectiveConfigSources? EffectiveConfigSources { get; init; }
    public IReadOnlyList<string>? AddnHostsPaths { get; init; }
    public bool NoHosts { get; init; }

    /// <summary>Version from line 1 of dnsmasq --version, e.g. "2.90".</summary>
    public string? DnsmasqVersion { get; init; }

    /// <summary>Why the version is unknown (dnsmasq missing or its output unreadable).</summary>
    public string? DnsmasqVersionError { get; init; }

    public string MinimumSupportedDnsmasqVersion { get; init; } = MinimumVersion;
    public bool DnsmasqVersionSupported { get; init; }

    /// <summary>Trimmed output of the status command, or "unknown".</summary>
    public string? DnsmasqStatus { get; init; }

    public bool ReloadCommandConfigured { get; init; }

    /// <summary>Compile options from line 2 of dnsmasq --version; true when unknown.</summary>
    public bool DnsmasqSupportsDhcp { get; init; } = true;
    public bool DnsmasqSupportsTftp { get; init; } = true;
    public bool DnsmasqSupportsDnssec { get; init; } = true;
    public bool DnsmasqSupportsDbus { get; init; } = true;
}
