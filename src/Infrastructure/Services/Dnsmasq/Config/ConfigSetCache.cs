/*
 * Turns an ordered list of dnsmasq config file paths, plus the lines already read from each file,
 * into an EffectiveConfigSources record that says, option by option, where each value came from.
 * BuildEffectiveConfigSources does no file I/O. It runs one lookup per option name over the same
 * paths and pathToLines. Most lookups go through ParseOptionWithSource, and addn-hosts, server,
 * local and the lease file go through DnsmasqConfIncludeParser. For single-value options only the
 * ConfigValueSource half of each result is kept, while repeatable options keep value and source
 * together. It is static and touches no fields, so its result depends only on its four arguments.
 */
using System.Threading.Channels;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Config.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.DnsmasqConfig;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Config;

public sealed partial class ConfigSetCache : IConfigSetCache, IApplicationSingleton, IDisposable
{
    /// <summary>
    /// Builds effective config sources from ordered file paths and each file's lines.
    /// </summary>
    private static EffectiveConfigSources BuildEffectiveConfigSources(
        IReadOnlyList<string> paths,
        IReadOnlyDictionary<string, string[]> pathToLines,
        string managedFilePath,
        string managedHostsFilePath)
    {
        // no-hosts is a flag, so the lookup result is cast to (bool, ConfigValueSource), and only
        // Item2, the source, reaches the record below. Every cast in this method must match the
        // shape the lookup gives for that option. The compiler does not check this, so a mismatch
        // only fails when the cast runs.
        var noHosts = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "no-hosts", managedFilePath);
        // addn-hosts is the only lookup that also receives managedHostsFilePath. Its path/source
        // pairs become PathWithSource entries, not ValueWithSource like the other repeatable
        // options.
        var addnHosts = DnsmasqConfIncludeParser.GetAddnHostsPathsFromConfigFilesWithSource(paths, pathToLines, managedFilePath, managedHostsFilePath);
        // hostsdir is read as a single string value. As with the other scalars, the string itself
        // is dropped and only its source is recorded.
        var hostsdir = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "hostsdir", managedFilePath);
        // server and local use the include parser's multi-value helper directly instead of
        // ParseOptionWithSource. Their tuples come back already typed, so no cast is needed.
        var servers = DnsmasqConfIncludeParser.GetMultiValueFromConfigFilesWithSource(paths, pathToLines, "server", managedFilePath);
        var localDomains = DnsmasqConfIncludeParser.GetMultiValueFromConfigFilesWithSource(paths, pathToLines, "local", managedFilePath);
        // From here through dhcp-option-pxe every option may occur many times, so each result is
        // cast to a list of (value, source) pairs, and each pair later becomes a ValueWithSource.
        // Each list must be non-null, because Select on a null source throws ArgumentNullException
        // when the record is built.
        var revServers = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "rev-server", managedFilePath);
        // The plain address option lands in listenAddresses, while listen-address two lines down
        // lands in listenAddress. Only their constructor positions tell them apart:
        // listenAddresses comes before interfaces and listenAddress comes after it.
        var listenAddresses = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "address", managedFilePath);
        var interfaces = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "interface", managedFilePath);
        // listen-address results go to listenAddress, singular, even though this is a list just
        // like listenAddresses above.
        var listenAddress = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "listen-address", managedFilePath);
        var exceptInterfaces = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "except-interface", managedFilePath);
        // The DHCP keys are plain strings with no compile-time tie to the record. The key text is
        // the only link between a dnsmasq option and the variable that carries its sources.
        var dhcpRanges = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-range", managedFilePath);
        // dhcp-host lines are gathered as whole strings with their sources; nothing here splits
        // them into separate fields.
        var dhcpHosts = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-host", managedFilePath);
        var dhcpOptions = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-option", managedFilePath);
        var dhcpMatches = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-match", managedFilePath);
        var dhcpBoots = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-boot", managedFilePath);
        // dhcp-ignore is held under the singular name dhcpIgnore, but it is still a list of every
        // occurrence the lookup returns.
        var dhcpIgnore = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-ignore", managedFilePath);
        var dhcpVendorClasses = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-vendorclass", managedFilePath);
        var dhcpUserClasses = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-userclass", managedFilePath);
        // ra-param and slaac are collected as lists, so each repeated line keeps its own source
        // instead of one winning.
        var raParams = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "ra-param", managedFilePath);
        var slaac = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "slaac", managedFilePath);
        var pxeServices = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "pxe-service", managedFilePath);
        var trustAnchors = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "trust-anchor", managedFilePath);
        // resolv-file is treated as repeatable, so each occurrence is passed on with its own
        // source, not just the last one.
        var resolvFiles = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "resolv-file", managedFilePath);
        var rebindDomainOks = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "rebind-domain-ok", managedFilePath);
        // bogus-nxdomain and ignore-address are looked up under separate keys and end up in
        // separate lists.
        var bogusNxdomains = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "bogus-nxdomain", managedFilePath);
        var ignoreAddresses = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "ignore-address", managedFilePath);
        var aliases = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "alias", managedFilePath);
        var filterRr = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "filter-rr", managedFilePath);
        var cacheRr = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "cache-rr", managedFilePath);
        var authServers = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "auth-server", managedFilePath);
        // The three no-dhcp*-interface variants are looked up under separate keys and stay in
        // separate lists; none is merged into another.
        var noDhcpInterfaces = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "no-dhcp-interface", managedFilePath);
        var noDhcpv4Interfaces = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "no-dhcpv4-interface", managedFilePath);
        var noDhcpv6Interfaces = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "no-dhcpv6-interface", managedFilePath);
        // domain is collected as a list, so several domain lines spread over different files each
        // keep their own source.
        var domains = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "domain", managedFilePath);
        // The record-style options from cname through host-record are gathered as unparsed
        // strings, each paired with its source.
        var cnames = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "cname", managedFilePath);
        var mxHosts = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "mx-host", managedFilePath);
        var srvHosts = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "srv-host", managedFilePath);
        var ptrRecords = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "ptr-record", managedFilePath);
        var txtRecords = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "txt-record", managedFilePath);
        var naptrRecords = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "naptr-record", managedFilePath);
        var hostRecords = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "host-record", managedFilePath);
        var dynamicHosts = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dynamic-host", managedFilePath);
        var interfaceNames = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "interface-name", managedFilePath);
        // dhcp-option-force is a different key from dhcp-option above, so its entries never appear
        // in dhcpOptions.
        var dhcpOptionForces = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-option-force", managedFilePath);
        var ipsets = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "ipset", managedFilePath);
        var nftsets = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "nftset", managedFilePath);
        var dhcpMacs = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-mac", managedFilePath);
        var dhcpNameMatches = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-name-match", managedFilePath);
        var dhcpIgnoreNames = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-ignore-names", managedFilePath);
        // The dhcp-hostsfile, dhcp-optsfile, dhcp-hostsdir and dhcp-optsdir entries are kept as
        // ValueWithSource strings; unlike addn-hosts they are not turned into PathWithSource.
        var dhcpHostsFiles = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-hostsfile", managedFilePath);
        var dhcpOptsFiles = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-optsfile", managedFilePath);
        var dhcpHostsDirs = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-hostsdir", managedFilePath);
        var dhcpOptsDirs = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-optsdir", managedFilePath);
        var connmarkAllowlists = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "connmark-allowlist", managedFilePath);
        var caaRecords = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "caa-record", managedFilePath);
        var dnsRrs = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dns-rr", managedFilePath);
        var synthDomains = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "synth-domain", managedFilePath);
        var authZones = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "auth-zone", managedFilePath);
        // auth-soa is gathered as a list named authSoaCandidates, so every occurrence is passed on
        // and none is picked here.
        var authSoaCandidates = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "auth-soa", managedFilePath);
        var authSecServers = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "auth-sec-servers", managedFilePath);
        var authPeers = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "auth-peer", managedFilePath);
        // The relay options dhcp-relay, dhcp-circuitid, dhcp-remoteid and dhcp-subscrid each get
        // their own list with per-line sources.
        var dhcpRelays = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-relay", managedFilePath);
        var dhcpCircuitIds = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-circuitid", managedFilePath);
        var dhcpRemoteIds = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-remoteid", managedFilePath);
        var dhcpSubscrids = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-subscrid", managedFilePath);
        var dhcpProxies = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-proxy", managedFilePath);
        var tagIfs = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "tag-if", managedFilePath);
        var bridgeInterfaces = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "bridge-interface", managedFilePath);
        var sharedNetworks = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "shared-network", managedFilePath);
        // dhcp-option-pxe is the last list in this block. In the constructor call it is likewise
        // the last list before the flag sources begin with expandHosts.
        var dhcpOptionPxes = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "dhcp-option-pxe", managedFilePath);

        // Flag options start here. Each result is a (bool, ConfigValueSource) pair, and the bool
        // is dropped for all of them except the 0x20 pair below, where it decides which source
        // wins.
        var expandHosts = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "expand-hosts", managedFilePath);
        var bogusPriv = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "bogus-priv", managedFilePath);
        // Like every flag here, strict-order passes only its source to the record; whether it is
        // set is not passed on.
        var strictOrder = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "strict-order", managedFilePath);
        var allServers = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "all-servers", managedFilePath);
        var noResolv = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "no-resolv", managedFilePath);
        var domainNeeded = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "domain-needed", managedFilePath);
        var noPoll = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "no-poll", managedFilePath);
        // bind-interfaces and bind-dynamic are looked up separately, and no precedence between
        // them is applied here, unlike the 0x20 pair below.
        var bindInterfaces = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "bind-interfaces", managedFilePath);
        var bindDynamic = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "bind-dynamic", managedFilePath);
        var noNegcache = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "no-negcache", managedFilePath);
        var dnsLoopDetect = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dns-loop-detect", managedFilePath);
        var stopDnsRebind = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "stop-dns-rebind", managedFilePath);
        var rebindLocalhostOk = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "rebind-localhost-ok", managedFilePath);
        var clearOnReload = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "clear-on-reload", managedFilePath);
        var filterwin2k = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "filterwin2k", managedFilePath);
        var filterA = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "filter-A", managedFilePath);
        var filterAaaa = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "filter-AAAA", managedFilePath);
        var localiseQueries = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "localise-queries", managedFilePath);
        var logDebug = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "log-debug", managedFilePath);
        var dhcpAuthoritative = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-authoritative", managedFilePath);
        var leasefileRo = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "leasefile-ro", managedFilePath);
        // enable-tftp and tftp-secure are parsed here, and tftp-no-fail and tftp-no-blocksize
        // further down. In the constructor call all four sit together, so the order of lookups is
        // no guide to the order of arguments.
        var enableTftp = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "enable-tftp", managedFilePath);
        var tftpSecure = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "tftp-secure", managedFilePath);
        var dnssec = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dnssec", managedFilePath);
        // dnssec-check-unsigned sits among the flags but is cast as (string, ConfigValueSource).
        // Casting it to the bool shape of its neighbours would not match.
        var dnssecCheckUnsigned = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dnssec-check-unsigned", managedFilePath);
        var readEthers = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "read-ethers", managedFilePath);
        var dhcpRapidCommit = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-rapid-commit", managedFilePath);
        // tftpNoFail and tftpNoBlocksize are parsed here, but they are passed to the constructor
        // right after tftpSecure and before dnssec.
        var tftpNoFail = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "tftp-no-fail", managedFilePath);
        var tftpNoBlocksize = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "tftp-no-blocksize", managedFilePath);
        var localmx = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "localmx", managedFilePath);
        var selfmx = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "selfmx", managedFilePath);
        var enableRa = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "enable-ra", managedFilePath);
        var logDhcp = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "log-dhcp", managedFilePath);
        // keep-in-foreground and no-daemon use separate keys and fill separate source slots.
        var keepInForeground = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "keep-in-foreground", managedFilePath);
        var noDaemon = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "no-daemon", managedFilePath);
        var proxyDnssec = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "proxy-dnssec", managedFilePath);
        // connmark-allowlist-enable is read as a string, unlike the nearby flags. It is a
        // different key from the repeatable connmark-allowlist gathered earlier.
        var connmarkAllowlistEnable = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "connmark-allowlist-enable", managedFilePath);
        var noRoundRobin = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "no-round-robin", managedFilePath);
        var dnssecNoTimecheck = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dnssec-no-timecheck", managedFilePath);
        var dnssecDebug = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dnssec-debug", managedFilePath);

        // leasequery is the one repeatable option in this mixed block. It is converted with Select
        // like the other lists and placed in the constructor right after dnssecDebug.
        var leasequeries = (IReadOnlyList<(string, ConfigValueSource)>)ParseOptionWithSource(paths, pathToLines, "leasequery", managedFilePath);
        // dhcp-generate-names, dhcp-broadcast and bootp-dynamic are cast as strings while their
        // neighbours are flags, so each cast here has to be checked against its own option.
        var dhcpGenerateNames = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-generate-names", managedFilePath);
        var dhcpBroadcast = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-broadcast", managedFilePath);
        // dhcp-sequential-ip and dhcp-ignore-clid return to the bool shape after the two string
        // options above.
        var dhcpSequentialIp = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-sequential-ip", managedFilePath);
        var dhcpIgnoreClid = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-ignore-clid", managedFilePath);
        var bootpDynamic = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "bootp-dynamic", managedFilePath);
        var noPing = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "no-ping", managedFilePath);
        var scriptArp = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "script-arp", managedFilePath);
        var scriptOnRenewal = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "script-on-renewal", managedFilePath);
        var dhcpNoOverride = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-no-override", managedFilePath);
        // The four quiet-* flags, including both quiet-dhcp and quiet-dhcp6, are looked up under
        // distinct keys, so each keeps its own source.
        var quietDhcp = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "quiet-dhcp", managedFilePath);
        var quietDhcp6 = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "quiet-dhcp6", managedFilePath);
        var quietRa = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "quiet-ra", managedFilePath);
        var quietTftp = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "quiet-tftp", managedFilePath);
        // The lease file comes from a dedicated parser helper rather than ParseOptionWithSource,
        // and only its source, Item2, is kept.
        var leaseFile = DnsmasqConfIncludeParser.GetDhcpLeaseFilePathFromConfigFilesWithSource(paths, pathToLines, managedFilePath);
        // From cache-size on, most options carry a single text value. Nothing here converts it to
        // a number, so a non-numeric value still just yields its source.
        var cacheSize = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "cache-size", managedFilePath);
        var port = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "port", managedFilePath);
        var localTtl = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "local-ttl", managedFilePath);
        // pid-file, user and group are string options; only where each was set survives into the
        // record.
        var pidFile = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "pid-file", managedFilePath);
        var user = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "user", managedFilePath);
        var group = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "group", managedFilePath);
        var logFacility = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "log-facility", managedFilePath);
        // log-queries, log-async and local-service are cast as strings rather than flags, and that
        // shape must agree with what the lookup returns for them.
        var logQueries = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "log-queries", managedFilePath);
        var authTtl = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "auth-ttl", managedFilePath);
        var ednsPacketMax = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "edns-packet-max", managedFilePath);
        // query-port, port-limit, min-port and max-port are each read as one string source, and no
        // check between min-port and max-port happens here.
        var queryPort = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "query-port", managedFilePath);
        var portLimit = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "port-limit", managedFilePath);
        var minPort = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "min-port", managedFilePath);
        var maxPort = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "max-port", managedFilePath);
        var logAsync = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "log-async", managedFilePath);
        var localService = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "local-service", managedFilePath);
        var dhcpLeaseMax = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-lease-max", managedFilePath);
        var negTtl = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "neg-ttl", managedFilePath);
        // The TTL options each become a separate string source; nothing here compares
        // max-cache-ttl with min-cache-ttl or neg-ttl.
        var maxTtl = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "max-ttl", managedFilePath);
        var maxCacheTtl = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "max-cache-ttl", managedFilePath);
        var minCacheTtl = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "min-cache-ttl", managedFilePath);
        var dhcpTtl = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-ttl", managedFilePath);
        var tftpRoot = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "tftp-root", managedFilePath);
        var pxePrompt = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "pxe-prompt", managedFilePath);
        // enable-dbus and enable-ubus are read as strings as well, so only the string-shaped cast
        // matches them.
        var enableDbus = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "enable-dbus", managedFilePath);
        var enableUbus = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "enable-ubus", managedFilePath);
        var fastDnsRetry = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "fast-dns-retry", managedFilePath);
        var dhcpScript = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-script", managedFilePath);
        var mxTarget = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "mx-target", managedFilePath);
        var dnsForwardMax = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dns-forward-max", managedFilePath);
        var dumpfile = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dumpfile", managedFilePath);
        var dumpmask = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dumpmask", managedFilePath);
        var addCpeId = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "add-cpe-id", managedFilePath);
        var dnssecTimestamp = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dnssec-timestamp", managedFilePath);
        var dnssecLimits = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dnssec-limits", managedFilePath);
        var dhcpAlternatePort = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-alternate-port", managedFilePath);
        // The local name duid holds the dhcp-duid option and luaScript holds dhcp-luascript. The
        // constructor sees only the variables, so these key strings are what tie them to dnsmasq's
        // option names.
        var duid = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-duid", managedFilePath);
        var luaScript = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-luascript", managedFilePath);
        var dhcpScriptUser = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-scriptuser", managedFilePath);
        var dhcpPxeVendor = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "dhcp-pxe-vendor", managedFilePath);
        var useStaleCache = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "use-stale-cache", managedFilePath);
        // add-mac and add-subnet are string-valued, while strip-mac and strip-subnet are flags.
        // The constructor takes them interleaved as add-mac, strip-mac, add-subnet, strip-subnet.
        var addMac = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "add-mac", managedFilePath);
        var stripMac = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "strip-mac", managedFilePath);
        var addSubnet = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "add-subnet", managedFilePath);
        var stripSubnet = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "strip-subnet", managedFilePath);
        var umbrella = ((string, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "umbrella", managedFilePath);
        // Both the do- and no- forms are read because they feed one shared source slot,
        // doX20EncodeSource.
        var doX20Encode = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "do-0x20-encode", managedFilePath);
        // The no- form is looked up under its own key, and on the next line its bool is used as
        // well as its source.
        var noX20Encode = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "no-0x20-encode", managedFilePath);
        // The no- form takes precedence. If no-0x20-encode is set in any file, its source is
        // chosen even when do-0x20-encode is also set. With only do-0x20-encode set, that source
        // is used. With neither set, the slot is null.
        var doX20EncodeSource = noX20Encode.Item1 ? noX20Encode.Item2
            : doX20Encode.Item1 ? doX20Encode.Item2
            : null;
        // conntrack is the last lookup, and its source is the final constructor argument after
        // doX20EncodeSource.
        var conntrack = ((bool, ConfigValueSource))ParseOptionWithSource(paths, pathToLines, "conntrack", managedFilePath);

        // EffectiveConfigSources is built positionally, and most arguments share the
        // ConfigValueSource type, so swapping two of them still compiles and silently
        // misattributes sources. Keep this list aligned with the record's parameter order, not
        // with the lookup order above. ToList runs each Select at once, so the record holds
        // finished lists rather than deferred queries.
        return new EffectiveConfigSources(
            noHosts.Item2,
            addnHosts.Select(t => new PathWithSource(t.Item1, t.Item2)).ToList(),
            hostsdir.Item2,
            servers.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            localDomains.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            revServers.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            listenAddresses.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            interfaces.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            listenAddress.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            exceptInterfaces.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpRanges.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpHosts.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpOptions.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpMatches.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpBoots.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpIgnore.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpVendorClasses.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpUserClasses.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            raParams.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            slaac.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            pxeServices.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            trustAnchors.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            resolvFiles.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            rebindDomainOks.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            bogusNxdomains.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            ignoreAddresses.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            aliases.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            filterRr.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            cacheRr.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            authServers.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            noDhcpInterfaces.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            noDhcpv4Interfaces.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            noDhcpv6Interfaces.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            domains.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            cnames.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            mxHosts.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            srvHosts.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            ptrRecords.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            txtRecords.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            naptrRecords.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            hostRecords.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dynamicHosts.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            interfaceNames.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpOptionForces.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            ipsets.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            nftsets.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpMacs.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpNameMatches.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpIgnoreNames.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpHostsFiles.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpOptsFiles.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpHostsDirs.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpOptsDirs.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            connmarkAllowlists.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            caaRecords.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dnsRrs.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            synthDomains.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            authZones.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            authSoaCandidates.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            authSecServers.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            authPeers.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpRelays.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpCircuitIds.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpRemoteIds.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpSubscrids.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpProxies.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            tagIfs.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            bridgeInterfaces.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            sharedNetworks.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpOptionPxes.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            expandHosts.Item2,
            bogusPriv.Item2,
            strictOrder.Item2,
            allServers.Item2,
            noResolv.Item2,
            domainNeeded.Item2,
            noPoll.Item2,
            bindInterfaces.Item2,
            bindDynamic.Item2,
            noNegcache.Item2,
            dnsLoopDetect.Item2,
            stopDnsRebind.Item2,
            rebindLocalhostOk.Item2,
            clearOnReload.Item2,
            filterwin2k.Item2,
            filterA.Item2,
            filterAaaa.Item2,
            localiseQueries.Item2,
            logDebug.Item2,
            dhcpAuthoritative.Item2,
            leasefileRo.Item2,
            enableTftp.Item2,
            tftpSecure.Item2,
            tftpNoFail.Item2,
            tftpNoBlocksize.Item2,
            dnssec.Item2,
            dnssecCheckUnsigned.Item2,
            readEthers.Item2,
            dhcpRapidCommit.Item2,
            localmx.Item2,
            selfmx.Item2,
            enableRa.Item2,
            logDhcp.Item2,
            keepInForeground.Item2,
            noDaemon.Item2,
            proxyDnssec.Item2,
            connmarkAllowlistEnable.Item2,
            noRoundRobin.Item2,
            dnssecNoTimecheck.Item2,
            dnssecDebug.Item2,
            leasequeries.Select(t => new ValueWithSource(t.Item1, t.Item2)).ToList(),
            dhcpGenerateNames.Item2,
            dhcpBroadcast.Item2,
            dhcpSequentialIp.Item2,
            dhcpIgnoreClid.Item2,
            bootpDynamic.Item2,
            noPing.Item2,
            scriptArp.Item2,
            scriptOnRenewal.Item2,
            dhcpNoOverride.Item2,
            quietDhcp.Item2,
            quietDhcp6.Item2,
            quietRa.Item2,
            quietTftp.Item2,
            leaseFile.Item2,
            cacheSize.Item2,
            port.Item2,
            localTtl.Item2,
            pidFile.Item2,
            user.Item2,
            group.Item2,
            logFacility.Item2,
            logQueries.Item2,
            authTtl.Item2,
            ednsPacketMax.Item2,
            queryPort.Item2,
            portLimit.Item2,
            minPort.Item2,
            maxPort.Item2,
            logAsync.Item2,
            localService.Item2,
            dhcpLeaseMax.Item2,
            negTtl.Item2,
            maxTtl.Item2,
            maxCacheTtl.Item2,
            minCacheTtl.Item2,
            dhcpTtl.Item2,
            tftpRoot.Item2,
            pxePrompt.Item2,
            enableDbus.Item2,
            enableUbus.Item2,
            fastDnsRetry.Item2,
            dhcpScript.Item2,
            mxTarget.Item2,
            dnsForwardMax.Item2,
            dumpfile.Item2,
            dumpmask.Item2,
            addCpeId.Item2,
            dnssecTimestamp.Item2,
            dnssecLimits.Item2,
            dhcpAlternatePort.Item2,
            duid.Item2,
            luaScript.Item2,
            dhcpScriptUser.Item2,
            dhcpPxeVendor.Item2,
            useStaleCache.Item2,
            addMac.Item2,
            stripMac.Item2,
            addSubnet.Item2,
            stripSubnet.Item2,
            umbrella.Item2,
            doX20EncodeSource,
            conntrack.Item2
        );
    }
}
