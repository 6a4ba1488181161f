namespace DnsmasqWebUI.Models.DnsRecords;

public static class DnsRecordFamilyExtensions
{
    /// <summary>The families of the advanced table (NAPTR to auth-peer).</summary>
    public static bool IsAdvancedFamily(this DnsRecordFamily family) => family >= DnsRecordFamily.Naptr;
}
