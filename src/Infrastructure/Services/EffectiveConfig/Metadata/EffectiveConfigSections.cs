/*
 * Sorts configuration option names into a fixed, ordered set of display sections and answers which
 * section an option belongs to. Sections is the single catalogue: GetSectionsInOrder and
 * GetOptionsInSection read it directly. GetSectionId uses a case-insensitive frozen lookup from
 * each option name to its section id, which BuildOptionToSection builds from the catalogue on the
 * first call and which is then reused. Option names not in the catalogue are reported as belonging
 * to the resolver section.
 */
using System.Collections.Frozen;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;

/// <summary>
/// Fixed section catalogue: stable <see cref="SectionId"/> and option membership.
/// </summary>
public static class EffectiveConfigSections
{
    /// <summary>
    /// These ids are the values GetSectionId returns and the keys GetOptionsInSection matches,
    /// ignoring case, so changing one changes what callers receive.
    /// </summary>
    public const string SectionHosts = "hosts";
    public const string SectionResolver = "resolver";
    public const string SectionDnsRecords = "dns-records";
    public const string SectionDhcp = "dhcp";
    public const string SectionTftpPxe = "tftp-pxe";
    public const string SectionDnssec = "dnssec";
    public const string SectionCache = "cache";
    public const string SectionProcess = "process";

    /// <summary>
    /// One catalogue entry: the id used for lookups, the display title, and the option names
    /// grouped under it.
    /// </summary>
    public sealed record SectionDef(string SectionId, string Title, string[] OptionNames);

    /// <summary>
    /// Entry order is the order GetSectionsInOrder reports. If a name were listed under two
    /// sections, GetSectionId would report the later one, while GetOptionsInSection would list it
    /// under both.
    /// </summary>
    public static readonly IReadOnlyList<SectionDef> Sections =
    [
        new(SectionHosts, "Hosts",
        [
            "no-hosts", "addn-hosts", "hostsdir", "expand-hosts", "domain"
        ]),
        new(SectionResolver, "Resolver / DNS",
        [
            "server", "local", "rev-server", "address", "resolv-file", "no-resolv",
            "domain-needed", "port", "log-queries", "strict-order", "all-servers",
            "auth-ttl", "edns-packet-max", "query-port", "port-limit", "min-port", "max-port",
            "dns-loop-detect", "stop-dns-rebind", "rebind-localhost-ok", "clear-on-reload",
            "bogus-priv", "rebind-domain-ok", "bogus-nxdomain", "ignore-address", "alias",
            "filter-rr", "filterwin2k", "filter-A", "filter-AAAA", "localise-queries",
            "fast-dns-retry", "ipset", "nftset", "connmark-allowlist-enable", "no-round-robin",
            "dns-forward-max", "connmark-allowlist", "add-cpe-id", "do-0x20-encode"
        ]),
        new(SectionDnsRecords, "DNS records",
        [
            "cname", "mx-host", "srv-host", "ptr-record", "txt-record", "naptr-record",
            "host-record", "dynamic-host", "interface-name", "caa-record", "dns-rr",
            "synth-domain", "auth-zone", "auth-soa", "auth-sec-servers", "auth-peer",
            "mx-target", "localmx", "selfmx"
        ]),
        new(SectionDhcp, "DHCP",
        [
            "no-dhcp-interface", "no-dhcpv4-interface", "no-dhcpv6-interface", "enable-ra",
            "dhcp-authoritative", "dhcp-rapid-commit", "leasefile-ro", "leasequery",
            "dhcp-generate-names", "read-ethers", "dhcp-broadcast", "dhcp-sequential-ip",
            "dhcp-ignore-clid", "bootp-dynamic", "no-ping", "script-arp", "script-on-renewal",
            "dhcp-no-override", "dhcp-script", "dhcp-alternate-port", "dhcp-duid",
            "dhcp-luascript", "dhcp-scriptuser", "dhcp-leasefile", "dhcp-lease-max", "dhcp-ttl",
            "dhcp-range", "dhcp-host", "dhcp-option", "dhcp-option-force", "dhcp-match",
            "dhcp-mac", "dhcp-name-match", "dhcp-ignore-names", "dhcp-hostsfile", "dhcp-optsfile",
            "dhcp-hostsdir", "dhcp-optsdir", "dhcp-boot", "dhcp-ignore", "dhcp-vendorclass",
            "dhcp-userclass", "dhcp-relay", "dhcp-circuitid", "dhcp-remoteid", "dhcp-subscrid",
            "dhcp-proxy", "tag-if", "bridge-interface", "shared-network", "ra-param", "slaac"
        ]),
        new(SectionTftpPxe, "TFTP / PXE",
        [
            "enable-tftp", "tftp-secure", "tftp-no-fail", "tftp-no-blocksize", "tftp-root", "pxe-prompt",
            "pxe-service", "dhcp-pxe-vendor", "dhcp-option-pxe"
        ]),
        new(SectionDnssec, "DNSSEC",
        [
            "dnssec", "dnssec-check-unsigned", "dnssec-no-timecheck", "dnssec-debug",
            "proxy-dnssec", "dnssec-timestamp", "dnssec-limits", "trust-anchor"
        ]),
        new(SectionCache, "Cache",
        [
            "cache-rr", "cache-size", "local-ttl", "no-negcache", "neg-ttl", "max-ttl",
            "max-cache-ttl", "min-cache-ttl", "use-stale-cache", "add-mac", "strip-mac",
            "add-subnet", "strip-subnet", "umbrella"
        ]),
        new(SectionProcess, "Process & networking",
        [
            "no-poll", "bind-interfaces", "bind-dynamic", "log-debug", "log-async",
            "local-service", "interface", "listen-address", "except-interface", "auth-server",
            "dumpfile", "dumpmask", "pid-file", "user", "group", "log-facility", "enable-dbus",
            "enable-ubus", "log-dhcp", "keep-in-foreground", "no-daemon", "conntrack",
            "quiet-dhcp", "quiet-dhcp6", "quiet-ra", "quiet-tftp"
        ]),
    ];

    /// <summary>
    /// Stays null until GetSectionId first needs it; the catalogue is fixed, so a dictionary built
    /// once stays valid.
    /// </summary>
    private static FrozenDictionary<string, string>? _optionToSection;

    public static string GetSectionId(string optionName)
    {
        if (_optionToSection == null)
        {
            _optionToSection = BuildOptionToSection();
        }

        // Lookup ignores case, so "Server" gives "resolver" and "dhcp-range" gives "dhcp". A name
        // that is not in any section, such as "foo", also gives "resolver", so unlisted options
        // are grouped under Resolver / DNS.
        return _optionToSection.TryGetValue(optionName, out var section) ? section : SectionResolver;
    }

    /// <summary>
    /// Builds a new list of id and title pairs on every call, in catalogue order.
    /// </summary>
    public static IReadOnlyList<(string SectionId, string Title)> GetSectionsInOrder() =>
        Sections.Select(s => (s.SectionId, s.Title)).ToList();

    public static IReadOnlyList<string> GetOptionsInSection(string sectionId)
    {
        // The match ignores case, so "DHCP" finds the "dhcp" entry. An unknown id gives an empty
        // list rather than null.
        var section = Sections.FirstOrDefault(s => string.Equals(s.SectionId, sectionId, StringComparison.OrdinalIgnoreCase));
        return section?.OptionNames ?? Array.Empty<string>();
    }

    private static FrozenDictionary<string, string> BuildOptionToSection()
    {
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var sec in Sections)
        {
            foreach (var opt in sec.OptionNames)
            {
                // Assigning through the indexer instead of calling Add means a repeated name does
                // not throw; the last section that lists it keeps it.
                dict[opt] = sec.SectionId;
            }
        }

        // The comparer is passed again so the frozen copy also ignores case when looking up names.
        return dict.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);
    }
}
