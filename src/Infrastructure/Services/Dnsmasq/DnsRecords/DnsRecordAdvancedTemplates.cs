/*
 * Lists the record options of the advanced type menu, each with a display title and a line
 * builder. The list is built once, when the class is first used.
 */
using DnsmasqWebUI.Models.DnsRecords;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

/// <summary>
/// The record types of the "Advanced type" menu.
/// </summary>
public static class DnsRecordAdvancedTemplates
{
    /// <summary>
    /// The line builder ignores the payload and uses only RawValue. For example, a row with raw
    /// value "a.com,0" under caa-record yields "caa-record=a.com,0".
    /// </summary>
    public static IReadOnlyList<AdvancedRecordTemplate> All { get; } =
        new (string Option, string Title)[]
        {
            ("naptr-record", "NAPTR (naptr-record)"),
            ("caa-record", "CAA (caa-record)"),
            ("dns-rr", "Raw RR (dns-rr)"),
            ("dynamic-host", "Dynamic host (dynamic-host)"),
            ("interface-name", "Interface name (interface-name)"),
            ("synth-domain", "Synthesized names (synth-domain)"),
            ("auth-zone", "Auth zone (auth-zone)"),
            ("auth-soa", "Auth SOA (auth-soa)"),
            ("auth-sec-servers", "Secondary servers (auth-sec-servers)"),
            ("auth-peer", "Auth peer (auth-peer)")
        }
        .Select(t => new AdvancedRecordTemplate(t.Option, t.Title, row => t.Option + "=" + row.RawValue))
        .ToList();
}
