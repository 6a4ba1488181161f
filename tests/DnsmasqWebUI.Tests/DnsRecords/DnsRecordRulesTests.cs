/*
 * Checks the DNS record projection and codecs on a real config set. BuildRows turns each record
 * line into a row with its issues, FilterRows applies the search, family, read-only, source and
 * issue filters, and each codec parses a line into a summary and writes it back unchanged.
 */
using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;

namespace DnsmasqWebUI.Tests.DnsRecords;

public class DnsRecordRulesTests : TempConfigTree
{
    [Fact]
    public async Task Rows_carry_duplicate_incomplete_alias_and_syntax_issues_and_filter_by_each_control()
    {
        Write("dnsmasq.conf", "cname=www.lan,router.lan", "cname=www.lan,router.lan", "host-record=www.lan,10.0.0.1", "ptr-record=1.0.0.10.in-addr.arpa",
            "conf-file=" + ManagedConf);
        // The only record in the managed file, and so the only editable row.
        Write("managed/webui.conf", "caa-record=lan,0,issue,ca.example");
        var status = (await Get<IStatusClient>().GetStatusAsync())!;
        var projection = Get<IDnsRecordsPageProjectionService>();

        var rows = projection.BuildRows(status, option => EffectiveConfigOptionAccessorsValues(status, option));

        string Issues(string option) => string.Join(" | ", rows.Where(r => r.OptionName == option).SelectMany(r => r.Issues).Select(i => i.Message).Distinct());
        // Distinct folds the messages that both cname rows carry into one.
        Assert.Equal("Duplicate cname line. | www.lan is both a CNAME alias and a host-record name.", Issues("cname"));
        Assert.Equal("www.lan is both a CNAME alias and a host-record name.", Issues("host-record"));
        Assert.Equal("Incomplete ptr-record: needs a name and a target.", Issues("ptr-record"));
        // The occurrence index is what keeps the two identical cname lines apart.
        Assert.Equal(new[] { "cname|0|www.lan,router.lan", "cname|1|www.lan,router.lan" }, rows.Where(r => r.OptionName == "cname").Select(r => r.OccurrenceId));

        IEnumerable<string> Filter(DnsRecordsQueryState q) => projection.FilterRows(rows, q).Select(r => r.OptionName);
        var all = new DnsRecordsQueryState("", DnsRecordsUiFamily.All, null, ShowReadOnly: true, OnlyWithIssues: false);
        Assert.Equal(new[] { "cname", "cname", "host-record", "ptr-record", "caa-record" }, Filter(all));
        Assert.Equal(new[] { "caa-record" }, Filter(all with { UiFamily = DnsRecordsUiFamily.Advanced }));
        Assert.Equal(new[] { "caa-record" }, Filter(all with { ShowReadOnly = false }));
        Assert.Equal(new[] { "caa-record" }, Filter(all with { SourcePathFilter = ManagedConf }));
        Assert.Equal(new[] { "host-record" }, Filter(all with { Search = "10.0.0.1" }));
        // Four rows: the two cname lines, the host-record and the ptr-record, since the caa-record
        // has no issue.
        Assert.Equal(4, Filter(all with { OnlyWithIssues = true }).Count());
    }

    [Fact]
    public async Task Advanced_records_without_their_required_parts_are_incomplete()
    {
        Write("dnsmasq.conf", "conf-file=" + ManagedConf);
        // Each record lacks a required part, and "caa-record=,,," has all of its fields empty.
        Write("managed/webui.conf", "caa-record=,,,", "naptr-record=lan", "dns-rr=lan", "synth-domain=dyn.lan");
        var status = (await Get<IStatusClient>().GetStatusAsync())!;

        var rows = Get<IDnsRecordsPageProjectionService>().BuildRows(status, option => EffectiveConfigOptionAccessorsValues(status, option));

        // The expected order is not the order written in the file, so the rows' order comes from
        // BuildRows.
        Assert.Equal(new[] { "naptr-record", "caa-record", "dns-rr", "synth-domain" },
            rows.Where(r => r.Issues.Any(i => i.Message.StartsWith($"Incomplete {r.OptionName}: needs "))).Select(r => r.OptionName));
    }

    /// <summary>
    /// Supplies BuildRows with an option's values, read through the accessor registered for that
    /// option.
    /// </summary>
    private static IReadOnlyList<string> EffectiveConfigOptionAccessorsValues(DnsmasqWebUI.Models.Dnsmasq.DnsmasqServiceStatus status, string option) =>
        DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata.EffectiveConfigOptionAccessors.Get(option)!.GetItems!(status).Select(i => i.Value).ToList();

    [Theory]
    [InlineData("srv-host", "_sip._tcp.lan,sip.lan,5060,10,5", "_sip._tcp.lan → sip.lan:5060 (priority 10, weight 5)")]
    [InlineData("naptr-record", "lan,10,20,U,E2U+sip,!^.*$!sip:info@lan!,.", "lan: order 10, preference 20, service E2U+sip")]
    [InlineData("caa-record", "lan,0,issue,ca.example,extra", "lan: issue ca.example,extra")]
    [InlineData("dns-rr", "lan,51,00aa", "lan: type 51")]
    [InlineData("dynamic-host", "nas.lan,0.0.0.5,::5,eth0", "nas.lan on eth0")]
    [InlineData("synth-domain", "dyn.lan,192.168.2.10,192.168.2.20,host-", "dyn.lan for 192.168.2.10,192.168.2.20")]
    [InlineData("auth-soa", "2024010101,hostmaster.lan,,,600", "serial 2024010101")]
    public void Record_lines_read_into_fields_and_write_back_unchanged(string option, string line, string summary)
    {
        var codec = Get<IDnsRecordDirectiveCodecProvider>().Get(option);

        // A null source, since the line comes from no file.
        var row = codec.Parse(new ValueWithSource(line, null), 0);

        Assert.Equal(summary, row.Summary);
        // The round trip keeps empty fields (",,," in auth-soa) and extra fields
        // ("ca.example,extra" in caa-record) exactly as they were.
        Assert.Equal(line, codec.Serialize(row));
    }
}
