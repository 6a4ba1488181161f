/*
 * Maps a fixed set of configuration option names to how each is parsed, written back and
 * validated, and for one option, to a structured value type. The validation settings are built
 * once as static records and shared by many entries. Every lookup uses the exact, case-sensitive
 * option name and returns null for a name that is not in the table, so callers such as
 * EffectiveConfigWriteSemantics can fall back to general behavior. A second, separate table holds
 * the positive and negative key names for inverse-pair options, so an option marked InversePair in
 * the first table has its key names only in the second.
 */
namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;


using DnsmasqWebUI.Models.Dhcp;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

/// <summary>
/// Both tables are static readonly and built once, and no method here changes them, so every caller
/// sees the same mappings.
/// </summary>
public static class EffectiveConfigSpecialOptionSemantics
{
    /// <summary>
    /// Used by options that may appear either as a bare key or as a key with a value, such as
    /// add-mac and dhcp-broadcast. Like every validation record in this class, it reports problems
    /// as errors and is checked on write.
    /// </summary>
    private static readonly OptionValidationSemantics KeyOnlyOrValue = new(
        Kind: OptionValidationKind.KeyOnlyOrValue,
        Severity: FieldIssueSeverity.Error,
        ValidateForWrite: true);

    /// <summary>
    /// Used only by do-0x20-encode, whose key names are looked up in InversePairKeysByOptionName.
    /// </summary>
    private static readonly OptionValidationSemantics InversePair = new(
        Kind: OptionValidationKind.InversePair,
        Severity: FieldIssueSeverity.Error,
        ValidateForWrite: true);

    /// <summary>
    /// The catch-all for repeatable options whose values have their own internal structure, such as
    /// server, dhcp-range and dhcp-host. It also covers leasequery, which is written as
    /// MultiKeyOnlyOrValue rather than MultiValue.
    /// </summary>
    private static readonly OptionValidationSemantics ComplexMulti = new(
        Kind: OptionValidationKind.Complex,
        Severity: FieldIssueSeverity.Error,
        ValidateForWrite: true);

    /// <summary>
    /// Applies only to listen-address. It is the only validation record in this class with
    /// ValidateForWrite set to false, so its IP address check carries ValidateForWrite false while
    /// every other option here carries true.
    /// </summary>
    private static readonly OptionValidationSemantics IpAddressMulti = new(
        Kind: OptionValidationKind.IpAddress,
        Severity: FieldIssueSeverity.Error,
        ValidateForWrite: false);

    /// <summary>
    /// Used by repeatable file options such as addn-hosts, resolv-file, dhcp-hostsfile and
    /// dhcp-optsfile. Each listed path must already exist.
    /// </summary>
    private static readonly OptionValidationSemantics PathFileMulti = new(
        Kind: OptionValidationKind.PathFile,
        Severity: FieldIssueSeverity.Error,
        ValidateForWrite: true,
        PathPolicy: PathExistencePolicy.MustExist);

    /// <summary>
    /// Used by the repeatable directory options dhcp-hostsdir and dhcp-optsdir. Each directory must
    /// already exist.
    /// </summary>
    private static readonly OptionValidationSemantics PathDirectoryMulti = new(
        Kind: OptionValidationKind.PathDirectory,
        Severity: FieldIssueSeverity.Error,
        ValidateForWrite: true,
        PathPolicy: PathExistencePolicy.MustExist);

    /// <summary>
    /// Has the same settings as PathFileMulti but is a separate instance, so changing one does not
    /// change the other. Used by dhcp-script and dhcp-luascript, where the named file itself must
    /// exist.
    /// </summary>
    private static readonly OptionValidationSemantics PathFileSingleMustExist = new(
        Kind: OptionValidationKind.PathFile,
        Severity: FieldIssueSeverity.Error,
        ValidateForWrite: true,
        PathPolicy: PathExistencePolicy.MustExist);

    /// <summary>
    /// Has the same settings as PathDirectoryMulti but is a separate instance. Used by hostsdir and
    /// tftp-root.
    /// </summary>
    private static readonly OptionValidationSemantics PathDirectorySingleMustExist = new(
        Kind: OptionValidationKind.PathDirectory,
        Severity: FieldIssueSeverity.Error,
        ValidateForWrite: true,
        PathPolicy: PathExistencePolicy.MustExist);

    /// <summary>
    /// Used by single-value files that may not exist yet, namely dhcp-leasefile, pid-file, dumpfile
    /// and dnssec-timestamp. Only the parent directory has to exist.
    /// </summary>
    private static readonly OptionValidationSemantics PathFileSingleParentMustExist = new(
        Kind: OptionValidationKind.PathFile,
        Severity: FieldIssueSeverity.Error,
        ValidateForWrite: true,
        PathPolicy: PathExistencePolicy.ParentMustExist);

    /// <summary>
    /// StringComparer.Ordinal makes the keys case-sensitive, so "Server" does not match "server".
    /// Because the initializer uses indexer assignment, a repeated key silently replaces the
    /// earlier entry instead of throwing. The first constructor argument repeats the key. Entries
    /// with LastWins parsing keep the last occurrence, and entries with Multi parsing keep all
    /// occurrences. do-0x20-encode is the only entry parsed as Flag, and dhcp-host is the only one
    /// given a structured value type.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, OptionSemantics> ByOptionName = new Dictionary<string, OptionSemantics>(StringComparer.Ordinal)
    {
        ["use-stale-cache"] = new("use-stale-cache", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.KeyOnlyOrValue, KeyOnlyOrValue),
        ["add-mac"] = new("add-mac", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.KeyOnlyOrValue, KeyOnlyOrValue),
        ["add-subnet"] = new("add-subnet", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.KeyOnlyOrValue, KeyOnlyOrValue),
        ["umbrella"] = new("umbrella", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.KeyOnlyOrValue, KeyOnlyOrValue),
        ["do-0x20-encode"] = new("do-0x20-encode", EffectiveConfigParserBehavior.Flag, EffectiveConfigWriteBehavior.InversePair, InversePair),
        ["connmark-allowlist-enable"] = new("connmark-allowlist-enable", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.KeyOnlyOrValue, KeyOnlyOrValue),
        ["dnssec-check-unsigned"] = new("dnssec-check-unsigned", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.KeyOnlyOrValue, KeyOnlyOrValue),
        ["leasequery"] = new("leasequery", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiKeyOnlyOrValue, ComplexMulti),

        ["server"] = new("server", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["local"] = new("local", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["rev-server"] = new("rev-server", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["address"] = new("address", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["rebind-domain-ok"] = new("rebind-domain-ok", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["bogus-nxdomain"] = new("bogus-nxdomain", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["ignore-address"] = new("ignore-address", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["alias"] = new("alias", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["ipset"] = new("ipset", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["nftset"] = new("nftset", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["listen-address"] = new("listen-address", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue,
            IpAddressMulti),

        ["dhcp-generate-names"] = new("dhcp-generate-names", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.KeyOnlyOrValue, KeyOnlyOrValue),
        ["dhcp-broadcast"] = new("dhcp-broadcast", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.KeyOnlyOrValue, KeyOnlyOrValue),
        ["bootp-dynamic"] = new("bootp-dynamic", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.KeyOnlyOrValue, KeyOnlyOrValue),

        ["addn-hosts"] = new("addn-hosts", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, PathFileMulti),
        ["resolv-file"] = new("resolv-file", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, PathFileMulti),

        ["hostsdir"] = new("hostsdir", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.SingleValue, PathDirectorySingleMustExist),
        ["dhcp-leasefile"] = new("dhcp-leasefile", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.SingleValue, PathFileSingleParentMustExist),
        ["tftp-root"] = new("tftp-root", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.SingleValue, PathDirectorySingleMustExist),

        ["pid-file"] = new("pid-file", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.SingleValue, PathFileSingleParentMustExist),
        ["dumpfile"] = new("dumpfile", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.SingleValue, PathFileSingleParentMustExist),
        ["dnssec-timestamp"] = new("dnssec-timestamp", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.SingleValue, PathFileSingleParentMustExist),
        ["dhcp-script"] = new("dhcp-script", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.SingleValue, PathFileSingleMustExist),
        ["dhcp-luascript"] = new("dhcp-luascript", EffectiveConfigParserBehavior.LastWins, EffectiveConfigWriteBehavior.SingleValue, PathFileSingleMustExist),

        ["dhcp-range"] = new("dhcp-range", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-host"] = new("dhcp-host", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti, typeof(DhcpHostEntry)),

        ["dhcp-option"] = new("dhcp-option", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-option-force"] = new("dhcp-option-force", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-match"] = new("dhcp-match", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-mac"] = new("dhcp-mac", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-ignore-names"] = new("dhcp-ignore-names", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-name-match"] = new("dhcp-name-match", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-ignore"] = new("dhcp-ignore", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-vendorclass"] = new("dhcp-vendorclass", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-userclass"] = new("dhcp-userclass", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),

        ["dhcp-hostsfile"] = new("dhcp-hostsfile", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, PathFileMulti),
        ["dhcp-optsfile"] = new("dhcp-optsfile", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, PathFileMulti),
        ["dhcp-hostsdir"] = new("dhcp-hostsdir", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, PathDirectoryMulti),
        ["dhcp-optsdir"] = new("dhcp-optsdir", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, PathDirectoryMulti),

        ["dhcp-relay"] = new("dhcp-relay", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-proxy"] = new("dhcp-proxy", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["ra-param"] = new("ra-param", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["tag-if"] = new("tag-if", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["bridge-interface"] = new("bridge-interface", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["shared-network"] = new("shared-network", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-boot"] = new("dhcp-boot", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-option-pxe"] = new("dhcp-option-pxe", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["pxe-service"] = new("pxe-service", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["slaac"] = new("slaac", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["trust-anchor"] = new("trust-anchor", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["connmark-allowlist"] = new("connmark-allowlist", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-circuitid"] = new("dhcp-circuitid", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-remoteid"] = new("dhcp-remoteid", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dhcp-subscrid"] = new("dhcp-subscrid", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["filter-rr"] = new("filter-rr", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["cache-rr"] = new("cache-rr", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["interface"] = new("interface", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),

        ["except-interface"] = new("except-interface", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["no-dhcp-interface"] = new("no-dhcp-interface", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["no-dhcpv4-interface"] = new("no-dhcpv4-interface", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["no-dhcpv6-interface"] = new("no-dhcpv6-interface", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),

        ["auth-server"] = new("auth-server", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),

        ["cname"] = new("cname", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["mx-host"] = new("mx-host", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["ptr-record"] = new("ptr-record", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["interface-name"] = new("interface-name", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["caa-record"] = new("caa-record", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["srv-host"] = new("srv-host", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["naptr-record"] = new("naptr-record", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["domain"] = new("domain", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["txt-record"] = new("txt-record", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["host-record"] = new("host-record", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dynamic-host"] = new("dynamic-host", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["dns-rr"] = new("dns-rr", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["synth-domain"] = new("synth-domain", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["auth-zone"] = new("auth-zone", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["auth-soa"] = new("auth-soa", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["auth-sec-servers"] = new("auth-sec-servers", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
        ["auth-peer"] = new("auth-peer", EffectiveConfigParserBehavior.Multi, EffectiveConfigWriteBehavior.MultiValue, ComplexMulti),
    };

    /// <summary>
    /// Holds the pair of keys that together express one on/off option. It is looked up separately
    /// from ByOptionName, so giving an option InversePair write behavior there does not add key
    /// names here.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, (string PositiveKey, string NegativeKey)> InversePairKeysByOptionName = new Dictionary<string, (string, string)>(StringComparer.Ordinal)
    {
        // For example, looking up "do-0x20-encode" gives PositiveKey "do-0x20-encode" and
        // NegativeKey "no-0x20-encode".
        ["do-0x20-encode"] = ("do-0x20-encode", "no-0x20-encode"),
    };

    /// <summary>
    /// Returns the whole OptionSemantics record for a listed name, or null for any other name. A
    /// null optionName makes Dictionary.TryGetValue throw ArgumentNullException rather than return
    /// null.
    /// </summary>
    public static OptionSemantics? TryGetSemantics(string optionName) =>
        ByOptionName.TryGetValue(optionName, out var semantics) ? semantics : null;

    /// <summary>
    /// The null result for an unlisted option passes through here unchanged.
    /// EffectiveConfigWriteSemantics.GetBehavior relies on that null to use its parser-based
    /// default. For example, "hostsdir" gives SingleValue, and a name not in the table gives null.
    /// </summary>
    public static EffectiveConfigWriteBehavior? GetWriteBehavior(string optionName) =>
        TryGetSemantics(optionName)?.WriteBehavior;

    /// <summary>
    /// Reads only InversePairKeysByOptionName, so it returns null for every option except
    /// do-0x20-encode, including options that ByOptionName lists.
    /// </summary>
    public static (string PositiveKey, string NegativeKey)? GetInversePairKeys(string optionName) =>
        InversePairKeysByOptionName.TryGetValue(optionName, out var pair) ? pair : null;

    /// <summary>
    /// Returns null both for unlisted names and for listed entries created without a type. Among
    /// the shown entries, only "dhcp-host" returns a type, typeof(DhcpHostEntry).
    /// </summary>
    public static Type? GetStructuredValueType(string optionName) =>
        TryGetSemantics(optionName)?.StructuredValueType;

    /// <summary>
    /// ToList copies the keys into a new List, so callers cannot reach or change the dictionary
    /// through the result.
    /// </summary>
    public static IReadOnlyCollection<string> GetAllOptionNames() =>
        ByOptionName.Keys.ToList();
}
