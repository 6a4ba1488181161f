using System;
using System.Collections.Generic;
using DnsmasqWebUI.Models.Dnsmasq;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;

/// <summary>
/// Classifies which runtime capability(ies) gate a given dnsmasq config
/// option. Used to disable fields that the installed dnsmasq build can't
/// actually use (e.g. a *-no-dhcp* build won't honour dhcp-range — it
/// prints "unknown option" or silently ignores the line). The matching
/// values come from the second line of `dnsmasq --version` parsed by
/// <see cref="DnsmasqServiceStatus"/>.
/// </summary>
public static class EffectiveConfigFeatureRequirements
{
    /// <summary>
    /// Option-name → required feature. Case-sensitive after a lowercase
    /// lookup; do NOT include `--no-*` variants; callers normalise via
    /// <see cref="ConfigFileParser.CanonicalKey"/> before consulting this.
    /// Options absent from the dictionary are core (always available).
    /// </summary>
    private static readonly IReadOnlyDictionary<string, DnsmasqFeature> RequiredByOption =
        new Dictionary<string, DnsmasqFeature>(StringComparer.Ordinal)
        {
            // DNSSEC
            ["dnssec"] = DnsmasqFeature.Dnssec,
            ["dnssec-check-unsigned"] = DnsmasqFeature.Dnssec,
            ["proxy-dnssec"] = DnsmasqFeature.Dnssec,
            ["trust-anchor"] = DnsmasqFeature.Dnssec,
            ["dnssec-no-timecheck"] = DnsmasqFeature.Dnssec,
            ["dnssec-debug"] = DnsmasqFeature.Dnssec,
            ["dnssec-timestamp"] = DnsmasqFeature.Dnssec,
            ["dnssec-limits"] = DnsmasqFeature.Dnssec,

            // DHCP
            ["dhcp-leasefile"] = DnsmasqFeature.Dhcp,
            ["dhcp-lease-max"] = DnsmasqFeature.Dhcp,
            ["dhcp-range"] = DnsmasqFeature.Dhcp,
            ["dhcp-host"] = DnsmasqFeature.Dhcp,
            ["dhcp-option"] = DnsmasqFeature.Dhcp,
            ["dhcp-option-force"] = DnsmasqFeature.Dhcp,
            ["dhcp-authoritative"] = DnsmasqFeature.Dhcp,
            ["dhcp-rapid-commit"] = DnsmasqFeature.Dhcp,
            ["dhcp-generate-names"] = DnsmasqFeature.Dhcp,
            ["dhcp-broadcast"] = DnsmasqFeature.Dhcp,
            ["dhcp-boot"] = DnsmasqFeature.Dhcp,
            ["dhcp-script"] = DnsmasqFeature.Dhcp,
            ["dhcp-hostsfile"] = DnsmasqFeature.Dhcp,
            ["dhcp-optsfile"] = DnsmasqFeature.Dhcp,
            ["dhcp-hostsdir"] = DnsmasqFeature.Dhcp,
            ["dhcp-optsdir"] = DnsmasqFeature.Dhcp,
            ["leasequery"] = DnsmasqFeature.Dhcp,
            ["leasefile-ro"] = DnsmasqFeature.Dhcp,
            ["dhcp-ttl"] = DnsmasqFeature.Dhcp,
            ["dhcp-match"] = DnsmasqFeature.Dhcp,
            ["dhcp-ignore"] = DnsmasqFeature.Dhcp,
            ["dhcp-ignore-names"] = DnsmasqFeature.Dhcp,
            ["dhcp-relay"] = DnsmasqFeature.Dhcp,
            ["dhcp-sequential-ip"] = DnsmasqFeature.Dhcp,
            ["dhcp-ignore-clid"] = DnsmasqFeature.Dhcp,
            ["bootp-dynamic"] = DnsmasqFeature.Dhcp,
            ["no-ping"] = DnsmasqFeature.Dhcp,
            ["script-arp"] = DnsmasqFeature.Dhcp,
            ["script-on-renewal"] = DnsmasqFeature.Dhcp,
            ["dhcp-no-override"] = DnsmasqFeature.Dhcp,
            ["dhcp-alternate-port"] = DnsmasqFeature.Dhcp,
            ["dhcp-duid"] = DnsmasqFeature.Dhcp,
            ["dhcp-luascript"] = DnsmasqFeature.Dhcp,
            ["dhcp-scriptuser"] = DnsmasqFeature.Dhcp,
            ["dhcp-mac"] = DnsmasqFeature.Dhcp,
            ["dhcp-name-match"] = DnsmasqFeature.Dhcp,
            ["dhcp-vendorclass"] = DnsmasqFeature.Dhcp,
            ["dhcp-userclass"] = DnsmasqFeature.Dhcp,
            ["ra-param"] = DnsmasqFeature.Dhcp,
            ["slaac"] = DnsmasqFeature.Dhcp,
            ["dhcp-circuitid"] = DnsmasqFeature.Dhcp,
            ["dhcp-remoteid"] = DnsmasqFeature.Dhcp,
            ["dhcp-subscrid"] = DnsmasqFeature.Dhcp,
            ["dhcp-proxy"] = DnsmasqFeature.Dhcp,
            ["dhcp-pxe-vendor"] = DnsmasqFeature.Dhcp,
            ["dhcp-option-pxe"] = DnsmasqFeature.Dhcp,

            // TFTP
            ["enable-tftp"] = DnsmasqFeature.Tftp,
            ["tftp-secure"] = DnsmasqFeature.Tftp,
            ["tftp-no-fail"] = DnsmasqFeature.Tftp,
            ["tftp-no-blocksize"] = DnsmasqFeature.Tftp,
            ["tftp-root"] = DnsmasqFeature.Tftp,
            ["pxe-prompt"] = DnsmasqFeature.Tftp,
            ["pxe-service"] = DnsmasqFeature.Tftp,

            // D-Bus
            ["enable-dbus"] = DnsmasqFeature.Dbus,
        };

    /// <summary>Returns the required feature for a canonical option name,
    /// or null if the option is always available.</summary>
    public static DnsmasqFeature? GetRequiredFeature(string optionName) =>
        RequiredByOption.TryGetValue(optionName, out var feature) ? feature : null;

    /// <summary>
    /// Returns true when the given feature is supported by the running
    /// dnsmasq build per its `--version` compile options. Null status
    /// returns true (don't disable anything when we don't know the
    /// capabilities — keep the old behaviour).
    /// </summary>
    public static bool IsSupported(DnsmasqFeature feature, DnsmasqServiceStatus? status)
    {
        // A null status means the build's capabilities are unknown, so every feature is reported
        // as supported rather than greying out fields that may work.
        if (status is null) return true;
        // Any enum value without an arm falls through to true. A newly added feature therefore
        // never disables a field until it is mapped to a status flag here.
        return feature switch
        {
            DnsmasqFeature.Dhcp => status.DnsmasqSupportsDhcp,
            DnsmasqFeature.Tftp => status.DnsmasqSupportsTftp,
            DnsmasqFeature.Dnssec => status.DnsmasqSupportsDnssec,
            DnsmasqFeature.Dbus => status.DnsmasqSupportsDbus,
            _ => true,
        };
    }

    /// <summary>
    /// Plain-English explanation for a disabled field. Lists the build name
    /// the user can map to "you'd need to install a different dnsmasq
    /// package" — no technical jargon about compile flags.
    /// </summary>
    public static string GetUnsupportedReason(DnsmasqFeature feature) => feature switch
    {
        DnsmasqFeature.Dhcp => "Your dnsmasq was built without DHCP support, so this option can't be used. Install or build dnsmasq with DHCP enabled to change it.",
        DnsmasqFeature.Tftp => "Your dnsmasq was built without TFTP support, so this option can't be used. Install or build dnsmasq with TFTP enabled to change it.",
        DnsmasqFeature.Dnssec => "Your dnsmasq was built without DNSSEC support, so this option can't be used. Install or build dnsmasq with DNSSEC enabled to change it.",
        DnsmasqFeature.Dbus => "Your dnsmasq was built without DBus support, so this option can't be used. Install or build dnsmasq with DBus enabled to change it.",
        _ => "This option isn't available with your current dnsmasq build.",
    };

    /// <summary>
    /// Returns (Disabled, Reason) for a config option name. Reason is null
    /// when the option is enabled.
    /// </summary>
    public static (bool Disabled, string? Reason) GetCapabilityDisabled(
        string optionName, DnsmasqServiceStatus? status)
    {
        // The lookup is ordinal, so a name that is not already canonical (for example "DHCP-range"
        // or "no-dhcp-range") finds no entry and is treated as a core option that is never
        // disabled.
        var required = GetRequiredFeature(optionName);
        // Options not in the table are core and stay enabled whatever the status says.
        if (required is null) return (false, null);

        // Unknown capabilities never disable a field. IsSupported would also return true for a
        // null status, but returning here keeps that rule visible and skips the switch.
        if (status is null) return (false, null);
        // A field is disabled only when a status is known and reports the feature as missing.
        if (IsSupported(required.Value, status)) return (false, null);

        // Reason is non-null only on this path, so callers can treat a null Reason as "enabled".
        return (true, GetUnsupportedReason(required.Value));
    }

    /// <summary>
    /// Generator gating by the canonical build-flag vocabulary. Used by
    /// DnsmasqConfigBuilder where only a Models-side capability snapshot
    /// is available.
    /// </summary>
    public static bool IsSupportedByCapabilities(
        string optionName, DnsmasqCompileCapabilities capabilities)
    {
        var required = GetRequiredFeature(optionName);
        // Core options are always emitted by the generator, whatever the capability snapshot says.
        if (required is null) return true;
        // The patterns match only non-null values, and null was already handled above. A feature
        // value with no arm here reaches the discard and is treated as supported, so this switch
        // and the one in IsSupported must gain an arm whenever the enum does.
        return required switch
        {
            DnsmasqFeature.Dhcp => capabilities.Dhcp,
            DnsmasqFeature.Tftp => capabilities.Tftp,
            DnsmasqFeature.Dnssec => capabilities.Dnssec,
            DnsmasqFeature.Dbus => capabilities.Dbus,
            _ => true,
        };
    }
}
