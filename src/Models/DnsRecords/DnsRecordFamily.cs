/*
 * Enumerates sixteen DNS record families with explicit values 0 to 15, so stored or compared
 * numbers stay fixed.
 */
namespace DnsmasqWebUI.Models.DnsRecords;

/// <summary>
/// DNS record families.
/// </summary>
public enum DnsRecordFamily
{
    Cname = 0,
    HostRecord = 1,
    Txt = 2,
    Ptr = 3,
    Mx = 4,
    Srv = 5,
    Naptr = 6,
    Caa = 7,
    DnsRr = 8,
    DynamicHost = 9,
    InterfaceName = 10,
    SynthDomain = 11,
    AuthZone = 12,
    AuthSoa = 13,
    AuthSecServers = 14,
    AuthPeer = 15
}
