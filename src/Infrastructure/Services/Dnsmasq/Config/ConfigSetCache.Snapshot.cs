/*
 * Keeps one parsed reading of the dnsmasq config files and hands it out until something discards
 * it. GetSnapshot builds the snapshot lazily under _lock and then reuses it, and Invalidate drops
 * it, so the next GetSnapshot calls Build again. Invalidate is called by the app after it writes a
 * file and by the directory watchers the constructor sets up. Build resolves the include chain
 * from the main file and reads each existing file once into a path-to-lines map. It passes that
 * same map to both BuildEffectiveConfig and BuildEffectiveConfigSources, so the values and the
 * file and line of each come from one reading. A read or access error yields a default snapshot
 * instead of an exception.
 */
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.DnsmasqConfig;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Config.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Models.Config;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Config;

public sealed partial class ConfigSetCache
{
    private readonly ApplicationOptions _options;
    private readonly ILogger<ConfigSetCache> _logger;
    /// <summary>
    /// Guards _snapshot. Watcher events arrive on thread-pool threads while pages call GetSnapshot,
    /// so both the lazy build and the reset take this lock.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Null when the main file's directory is missing or cannot be derived, leaving only explicit
    /// Invalidate calls to refresh the snapshot.
    /// </summary>
    private FileSystemWatcher? _watcherMain;
    /// <summary>
    /// Null when no managed file is configured, when its directory cannot be watched, or when it
    /// shares the main watcher's directory.
    /// </summary>
    private FileSystemWatcher? _watcherManaged;
    /// <summary>
    /// Null means stale or never built; the next GetSnapshot fills it.
    /// </summary>
    private ConfigSetSnapshot? _snapshot;

    /// <summary>
    /// Watches the directories of the main and the managed config file; any change there makes
    /// the next snapshot read the files again.
    /// </summary>
    public ConfigSetCache(IOptions<ApplicationOptions> options, ILogger<ConfigSetCache> logger)
    {
        _options = options.Value;
        _logger = logger;
        _watcherMain = Watch(_options.MainConfigPath);
        // A second watcher is made only for a different directory, compared ordinally after
        // full-path resolution. For example, main /etc/dnsmasq.conf with managed
        // /etc/dnsmasq.d/app.conf gets two watchers, and managed /etc/app.conf gets none. If the
        // main watcher is null, the comparison with a null Path fails, so the managed directory is
        // still watched.
        _watcherManaged = _options.ManagedFilePath is { } managed
            && !string.Equals(Path.GetDirectoryName(Path.GetFullPath(managed)), _watcherMain?.Path, StringComparison.Ordinal)
            ? Watch(managed)
            : null;
    }

    public ConfigSetSnapshot GetSnapshot()
    {
        // Build runs inside the lock, so concurrent callers wait for one build rather than each
        // reading the files. An Invalidate that arrives mid-build waits and then clears the fresh
        // result, so that change is not lost.
        lock (_lock)
            return _snapshot ??= Build();
    }

    public void Invalidate()
    {
        // Only clears the snapshot; the rebuild waits for the next GetSnapshot, so a burst of
        // watcher events costs one read of the files.
        lock (_lock)
            _snapshot = null;
    }

    private FileSystemWatcher? Watch(string filePath)
    {
        var directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
        // A bare root path gives no directory name, and FileSystemWatcher cannot be built on a
        // missing directory; either way nothing is watched.
        if (directory is null || !Directory.Exists(directory))
            return null;
        // The whole directory is watched, not one file, and subdirectories are not included. Any
        // change to a neighbouring file also invalidates, which costs only a re-read.
        var watcher = new FileSystemWatcher(directory)
        {
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size
        };
        // FileName covers creates, deletes and renames, while LastWrite and Size cover edits in
        // place. One save can raise several events, which is harmless because clearing an
        // already-null snapshot changes nothing.
        watcher.Changed += (_, _) => Invalidate();
        watcher.Created += (_, _) => Invalidate();
        watcher.Deleted += (_, _) => Invalidate();
        watcher.Renamed += (_, _) => Invalidate();
        // Enabled only after every handler is attached, so no event is raised before Invalidate is
        // wired.
        watcher.EnableRaisingEvents = true;
        return watcher;
    }

    /// <summary>
    /// Reads the files in load order. Without a readable main file the set holds only the main
    /// entry and every value is at its default.
    /// </summary>
    private ConfigSetSnapshot Build()
    {
        // An unset option becomes "" so the parser helpers below always receive a string.
        var managedFilePath = _options.ManagedFilePath ?? "";
        var managedHostsFilePath = _options.ManagedHostsFilePath ?? "";
        try
        {
            // Gives the files in dnsmasq's load order with how each was reached. This order
            // decides which occurrence counts as first or last in ParseOptionWithSource.
            var files = DnsmasqConfIncludeParser.ResolveConfigFiles(_options.MainConfigPath);
            // The set lists every resolved file, including ones that do not exist, and marks the
            // one that is the managed file.
            var set = new DnsmasqConfigSet(files
                .Select(f => new DnsmasqConfigSetEntry(f.Path, f.Source, DnsmasqConfIncludeParser.IsSamePath(f.Path, managedFilePath)))
                .ToList());
            // Only existing files are read. A file deleted between this check and the read throws
            // FileNotFoundException, an IOException, and lands in the fallback below.
            var paths = files.Where(f => File.Exists(f.Path)).Select(f => f.Path).ToList();
            // Each file is read once here and shared by both builders instead of being reopened
            // per option.
            var pathToLines = paths.ToDictionary(p => p, File.ReadAllLines, StringComparer.Ordinal);
            return new ConfigSetSnapshot(
                set,
                BuildEffectiveConfig(paths, pathToLines, managedFilePath, managedHostsFilePath),
                BuildEffectiveConfigSources(paths, pathToLines, managedFilePath, managedHostsFilePath));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Missing permissions or I/O failures are logged. Any other exception type is not
            // caught here and reaches the caller.
            _logger.LogWarning(e, "Could not read the dnsmasq config from {MainConfigPath}", _options.MainConfigPath);
            // The fallback set holds just the main path, marked not managed, with default values
            // and default sources. Because it is cached like a normal snapshot, it stays until the
            // next Invalidate.
            return new ConfigSetSnapshot(
                new DnsmasqConfigSet([new DnsmasqConfigSetEntry(Path.GetFullPath(_options.MainConfigPath), DnsmasqConfFileSource.Main, false)]),
                new EffectiveDnsmasqConfig(),
                CreateDefaultEffectiveConfigSources());
        }
    }

    /// <summary>
    /// One option's occurrences in the shape EffectiveConfigParserBehaviorMap gives it: a flag is
    /// (set, first line), a last-wins option (last value, its line) with "" for a bare key, and a
    /// repeatable option the list of (value, line).
    /// </summary>
    private static object ParseOptionWithSource(
        IReadOnlyList<string> paths,
        IReadOnlyDictionary<string, string[]> pathToLines,
        string optionName,
        string managedFilePath)
    {
        // Every occurrence of the option across the files in load order, each with the file and
        // line it came from.
        var found = DnsmasqConfIncludeParser.GetMultiValueFromConfigFilesWithSource(paths, pathToLines, optionName, managedFilePath);
        // The result is boxed as object, so each caller must cast to the tuple type that matches
        // the option's behavior in the map. Reading a last-wins option through the Flag helper
        // throws InvalidCastException. For example, "port=53" then "port=5353" yields ("5353", its
        // line), while a flag set in two files reports the line of the first.
        return EffectiveConfigParserBehaviorMap.GetBehavior(optionName) switch
        {
            EffectiveConfigParserBehavior.Flag => found.Count > 0 ? (true, found[0].Source) : (false, (ConfigValueSource?)null),
            EffectiveConfigParserBehavior.Multi => found,
            _ => found.Count > 0 ? (found[^1].Value, found[^1].Source) : ((string?)null, (ConfigValueSource?)null)
        };
    }

    /// <summary>
    /// The effective values, read with the same parser as their sources; the int options go
    /// through TryParseInt, and no-0x20-encode wins over do-0x20-encode.
    /// </summary>
    private static EffectiveDnsmasqConfig BuildEffectiveConfig(
        IReadOnlyList<string> paths,
        IReadOnlyDictionary<string, string[]> pathToLines,
        string managedFilePath,
        string managedHostsFilePath)
    {
        // Each helper ignores the source part and keeps only the value, and it is correct only for
        // options whose map behavior matches it. Int parses the last-wins string, so
        // "cache-size=1000" gives 1000.
        bool Flag(string option) => (((bool, ConfigValueSource?))ParseOptionWithSource(paths, pathToLines, option, managedFilePath)).Item1;
        string? Str(string option) => (((string?, ConfigValueSource?))ParseOptionWithSource(paths, pathToLines, option, managedFilePath)).Item1;
        int? Int(string option) => TryParseInt(Str(option));
        IReadOnlyList<string> Multi(string option) =>
            ((IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, option, managedFilePath)).Select(t => t.Item1).ToList();

        // server and local are read straight from the parser as lists, not through the behavior
        // map. addn-hosts also takes the managed hosts path, and the lease file comes from its own
        // helper. For the 0x20 state, no-0x20-encode is checked first, so a config holding both
        // flags gives Disabled, do-0x20-encode alone gives Enabled, and neither gives Default.
        return new EffectiveDnsmasqConfig(
            NoHosts: Flag("no-hosts"),
            AddnHostsPaths: DnsmasqConfIncludeParser.GetAddnHostsPathsFromConfigFilesWithSource(paths, pathToLines, managedFilePath, managedHostsFilePath).Select(t => t.Path).ToList(),
            HostsdirPath: Str("hostsdir"),
            ServerValues: DnsmasqConfIncludeParser.GetMultiValueFromConfigFilesWithSource(paths, pathToLines, "server", managedFilePath).Select(t => t.Value).ToList(),
            LocalValues: DnsmasqConfIncludeParser.GetMultiValueFromConfigFilesWithSource(paths, pathToLines, "local", managedFilePath).Select(t => t.Value).ToList(),
            RevServerValues: Multi("rev-server"),
            AddressValues: Multi("address"),
            Interfaces: Multi("interface"),
            ListenAddresses: Multi("listen-address"),
            ExceptInterfaces: Multi("except-interface"),
            DhcpRanges: Multi("dhcp-range"),
            DhcpHostLines: Multi("dhcp-host"),
            DhcpOptionLines: Multi("dhcp-option"),
            DhcpMatchValues: Multi("dhcp-match"),
            DhcpBootValues: Multi("dhcp-boot"),
            DhcpIgnoreValues: Multi("dhcp-ignore"),
            DhcpVendorclassValues: Multi("dhcp-vendorclass"),
            DhcpUserclassValues: Multi("dhcp-userclass"),
            RaParamValues: Multi("ra-param"),
            SlaacValues: Multi("slaac"),
            PxeServiceValues: Multi("pxe-service"),
            TrustAnchorValues: Multi("trust-anchor"),
            ResolvFiles: Multi("resolv-file"),
            RebindDomainOkValues: Multi("rebind-domain-ok"),
            BogusNxdomainValues: Multi("bogus-nxdomain"),
            IgnoreAddressValues: Multi("ignore-address"),
            AliasValues: Multi("alias"),
            FilterRrValues: Multi("filter-rr"),
            CacheRrValues: Multi("cache-rr"),
            AuthServerValues: Multi("auth-server"),
            NoDhcpInterfaceValues: Multi("no-dhcp-interface"),
            NoDhcpv4InterfaceValues: Multi("no-dhcpv4-interface"),
            NoDhcpv6InterfaceValues: Multi("no-dhcpv6-interface"),
            DomainValues: Multi("domain"),
            CnameValues: Multi("cname"),
            MxHostValues: Multi("mx-host"),
            SrvValues: Multi("srv-host"),
            PtrRecordValues: Multi("ptr-record"),
            TxtRecordValues: Multi("txt-record"),
            NaptrRecordValues: Multi("naptr-record"),
            HostRecordValues: Multi("host-record"),
            DynamicHostValues: Multi("dynamic-host"),
            InterfaceNameValues: Multi("interface-name"),
            DhcpOptionForceLines: Multi("dhcp-option-force"),
            IpsetValues: Multi("ipset"),
            NftsetValues: Multi("nftset"),
            DhcpMacValues: Multi("dhcp-mac"),
            DhcpNameMatchValues: Multi("dhcp-name-match"),
            DhcpIgnoreNamesValues: Multi("dhcp-ignore-names"),
            DhcpHostsfilePaths: Multi("dhcp-hostsfile"),
            DhcpOptsfilePaths: Multi("dhcp-optsfile"),
            DhcpHostsdirPaths: Multi("dhcp-hostsdir"),
            DhcpOptsdirPaths: Multi("dhcp-optsdir"),
            ConnmarkAllowlistValues: Multi("connmark-allowlist"),
            CaaRecordValues: Multi("caa-record"),
            DnsRrValues: Multi("dns-rr"),
            SynthDomainValues: Multi("synth-domain"),
            AuthZoneValues: Multi("auth-zone"),
            AuthSoaValues: Multi("auth-soa"),
            AuthSecServersValues: Multi("auth-sec-servers"),
            AuthPeerValues: Multi("auth-peer"),
            DhcpRelayValues: Multi("dhcp-relay"),
            DhcpCircuitidValues: Multi("dhcp-circuitid"),
            DhcpRemoteidValues: Multi("dhcp-remoteid"),
            DhcpSubscridValues: Multi("dhcp-subscrid"),
            DhcpProxyValues: Multi("dhcp-proxy"),
            TagIfValues: Multi("tag-if"),
            BridgeInterfaceValues: Multi("bridge-interface"),
            SharedNetworkValues: Multi("shared-network"),
            DhcpOptionPxeValues: Multi("dhcp-option-pxe"),
            ExpandHosts: Flag("expand-hosts"),
            BogusPriv: Flag("bogus-priv"),
            StrictOrder: Flag("strict-order"),
            AllServers: Flag("all-servers"),
            NoResolv: Flag("no-resolv"),
            DomainNeeded: Flag("domain-needed"),
            NoPoll: Flag("no-poll"),
            BindInterfaces: Flag("bind-interfaces"),
            BindDynamic: Flag("bind-dynamic"),
            NoNegcache: Flag("no-negcache"),
            DnsLoopDetect: Flag("dns-loop-detect"),
            StopDnsRebind: Flag("stop-dns-rebind"),
            RebindLocalhostOk: Flag("rebind-localhost-ok"),
            ClearOnReload: Flag("clear-on-reload"),
            Filterwin2k: Flag("filterwin2k"),
            FilterA: Flag("filter-A"),
            FilterAaaa: Flag("filter-AAAA"),
            LocaliseQueries: Flag("localise-queries"),
            LogDebug: Flag("log-debug"),
            DhcpAuthoritative: Flag("dhcp-authoritative"),
            LeasefileRo: Flag("leasefile-ro"),
            EnableTftp: Flag("enable-tftp"),
            TftpSecure: Flag("tftp-secure"),
            TftpNoFail: Flag("tftp-no-fail"),
            TftpNoBlocksize: Flag("tftp-no-blocksize"),
            Dnssec: Flag("dnssec"),
            DnssecCheckUnsigned: Str("dnssec-check-unsigned"),
            ReadEthers: Flag("read-ethers"),
            DhcpRapidCommit: Flag("dhcp-rapid-commit"),
            Localmx: Flag("localmx"),
            Selfmx: Flag("selfmx"),
            EnableRa: Flag("enable-ra"),
            LogDhcp: Flag("log-dhcp"),
            KeepInForeground: Flag("keep-in-foreground"),
            NoDaemon: Flag("no-daemon"),
            ProxyDnssec: Flag("proxy-dnssec"),
            ConnmarkAllowlistEnable: Str("connmark-allowlist-enable"),
            NoRoundRobin: Flag("no-round-robin"),
            DnssecNoTimecheck: Flag("dnssec-no-timecheck"),
            DnssecDebug: Flag("dnssec-debug"),
            LeasequeryValues: Multi("leasequery"),
            DhcpGenerateNames: Str("dhcp-generate-names"),
            DhcpBroadcast: Str("dhcp-broadcast"),
            DhcpSequentialIp: Flag("dhcp-sequential-ip"),
            DhcpIgnoreClid: Flag("dhcp-ignore-clid"),
            BootpDynamic: Str("bootp-dynamic"),
            NoPing: Flag("no-ping"),
            ScriptArp: Flag("script-arp"),
            ScriptOnRenewal: Flag("script-on-renewal"),
            DhcpNoOverride: Flag("dhcp-no-override"),
            QuietDhcp: Flag("quiet-dhcp"),
            QuietDhcp6: Flag("quiet-dhcp6"),
            QuietRa: Flag("quiet-ra"),
            QuietTftp: Flag("quiet-tftp"),
            DhcpLeaseFilePath: DnsmasqConfIncludeParser.GetDhcpLeaseFilePathFromConfigFilesWithSource(paths, pathToLines, managedFilePath).Path,
            CacheSize: Int("cache-size"),
            Port: Int("port"),
            LocalTtl: Int("local-ttl"),
            PidFilePath: Str("pid-file"),
            User: Str("user"),
            Group: Str("group"),
            LogFacility: Str("log-facility"),
            LogQueries: Str("log-queries"),
            AuthTtl: Int("auth-ttl"),
            EdnsPacketMax: Int("edns-packet-max"),
            QueryPort: Int("query-port"),
            PortLimit: Int("port-limit"),
            MinPort: Int("min-port"),
            MaxPort: Int("max-port"),
            LogAsync: Str("log-async"),
            LocalService: Str("local-service"),
            DhcpLeaseMax: Int("dhcp-lease-max"),
            NegTtl: Int("neg-ttl"),
            MaxTtl: Int("max-ttl"),
            MaxCacheTtl: Int("max-cache-ttl"),
            MinCacheTtl: Int("min-cache-ttl"),
            DhcpTtl: Int("dhcp-ttl"),
            TftpRootPath: Str("tftp-root"),
            PxePrompt: Str("pxe-prompt"),
            EnableDbus: Str("enable-dbus"),
            EnableUbus: Str("enable-ubus"),
            FastDnsRetry: Str("fast-dns-retry"),
            DhcpScriptPath: Str("dhcp-script"),
            MxTarget: Str("mx-target"),
            DnsForwardMax: Int("dns-forward-max"),
            DumpfilePath: Str("dumpfile"),
            Dumpmask: Str("dumpmask"),
            AddCpeId: Str("add-cpe-id"),
            DnssecTimestamp: Str("dnssec-timestamp"),
            DnssecLimits: Str("dnssec-limits"),
            DhcpAlternatePort: Str("dhcp-alternate-port"),
            DhcpDuid: Str("dhcp-duid"),
            DhcpLuascriptPath: Str("dhcp-luascript"),
            DhcpScriptuser: Str("dhcp-scriptuser"),
            DhcpPxeVendor: Str("dhcp-pxe-vendor"),
            UseStaleCache: Str("use-stale-cache"),
            AddMac: Str("add-mac"),
            StripMac: Flag("strip-mac"),
            AddSubnet: Str("add-subnet"),
            StripSubnet: Flag("strip-subnet"),
            Umbrella: Str("umbrella"),
            Do0x20EncodeState: Flag("no-0x20-encode") ? ExplicitToggleState.Disabled : Flag("do-0x20-encode") ? ExplicitToggleState.Enabled : ExplicitToggleState.Default,
            Conntrack: Flag("conntrack"));
    }
}
