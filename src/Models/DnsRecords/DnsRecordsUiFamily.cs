/*
 * Enumerates eight filter families for the DNS records UI, each carrying a UiLabel display name
 * and UiDescription text from the Models.Ui namespace; values start at All = 0, so they do not
 * line up numerically with DnsRecordFamily, where Cname is 0 rather than 1.
 */
using DnsmasqWebUI.Models.Ui;

namespace DnsmasqWebUI.Models.DnsRecords;

/// <summary>
/// Compact filter/icon family for the DNS records UI.
/// </summary>
public enum DnsRecordsUiFamily
{
    [UiLabel("All DNS types")]
    [UiDescription("Show managed and parsed DNS records together.")]
    All = 0,

    [UiLabel("CNAME / domain")]
    [UiDescription("Filter to CNAME records and domain aliases.")]
    Cname = 1,

    [UiLabel("Hosts (A / AAAA)")]
    [UiDescription("Filter to host-record entries with IPv4 or IPv6 addresses.")]
    HostRecord = 2,

    [UiLabel("TXT records")]
    [UiDescription("Filter to unclassified TXT records, including ACME-like example TXT values.")]
    Txt = 3,

    [UiLabel("PTR / reverse")]
    [UiDescription("Filter to PTR or reverse DNS records.")]
    Ptr = 4,

    [UiLabel("MX records")]
    [UiDescription("Filter to mail exchanger records.")]
    Mx = 5,

    [UiLabel("SRV records")]
    [UiDescription("Filter to service locator records.")]
    Srv = 6,

    /// <summary>
    /// Collects the families that have no dedicated member here, as its description lists.
    /// </summary>
    [UiLabel("Advanced / raw")]
    [UiDescription("Show NAPTR, CAA, DNS RR, dynamic host, interface-name, synth-domain, auth, and unknown raw records.")]
    Advanced = 7
}
