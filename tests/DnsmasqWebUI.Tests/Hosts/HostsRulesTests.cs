/*
 * Checks the hosts rules without rendering a page: name expansion by domain range, entry
 * validation, parsing and writing hosts lines with their comments, and how the page projection
 * groups and filters rows. The projection service comes from the app's own registrations over a
 * temporary tree.
 */
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.DnsmasqConfig;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Hosts.Abstractions;
using DnsmasqWebUI.Models.Hosts;

namespace DnsmasqWebUI.Tests.Hosts;

public class HostsRulesTests : TempConfigTree
{
    [Theory]
    [InlineData("192.168.1.5", "nas,nas.lan,nas.lan2")]
    [InlineData("192.168.1.50", "nas,nas.lan")]
    [InlineData("10.0.0.7", "nas,nas.lan,nas.home")]
    [InlineData("172.16.0.9", "nas,nas.lan,nas.other")]
    public void Expand_hosts_adds_the_domain_whose_range_holds_the_address(string address, string expected)
    {
        // The domain entries take the forms name with start and end address, name with CIDR, name
        // with CIDR and "local", name alone, and name with an interface.
        string[] domains = ["lan2,192.168.1.1,192.168.1.9", "lan,192.168.1.0/24", "home,10.0.0.0/8,local", "other", "eth,eth0"];

        Assert.Equal(expected.Split(','), HostsEffectiveNames.Expand(["nas", "nas.lan"], true, domains, address));
        // When expansion is off the names come back unchanged.
        Assert.Equal(["nas"], HostsEffectiveNames.Expand(["nas"], false, domains, address));
    }

    [Fact]
    public void Entry_checks_refuse_short_addresses_and_bad_names()
    {
        // A short dotted form such as "10.1" is refused, as is a name holding a space; address
        // errors come before name errors.
        Assert.Equal(new[] { "'10.1' is not an IPv4 or IPv6 address.", "'bad name' is not a valid host name." },
            HostsEntryEditValidator.GetErrors("10.1", ["ok", "bad name"]));
        // An address of only spaces counts as missing, and an empty name list gives its own
        // message.
        Assert.Equal(new[] { "Address is required.", "At least one name is required." }, HostsEntryEditValidator.GetErrors(" ", []));
        Assert.True(HostsEntryEditValidator.IsValid("fe80::1", ["router.lan"]));
    }

    [Fact]
    public void Hosts_lines_read_and_write_back_with_comments_kept()
    {
        // The tab and the double space between fields test that any run of whitespace splits
        // fields.
        var entries = HostsFileLineParser.Parse(["# header", "", "10.0.0.1\trouter  gw # main gateway", "junk"]);

        // The comment, the blank line and the unparseable "junk" line are all passthrough, and
        // only the real entry is parsed.
        Assert.Equal(new[] { true, true, false, true }, entries.Select(e => e.IsPassthrough));
        Assert.Equal(("10.0.0.1", "router gw", "main gateway"), (entries[2].Address, string.Join(' ', entries[2].Names), entries[2].InlineComment));
        // Passthrough lines are written back as read, while entries are rejoined with single
        // spaces and " # " before the comment.
        Assert.Equal(new[] { "# header", "", "10.0.0.1 router gw # main gateway", "junk" }, entries.Select(HostsFileLineParser.FormatLine));
        // The newline turns into a space, and the leading "#" and the trailing space are removed.
        Assert.Equal("two lines", HostsFileLineParser.SanitizeInlineComment("# two\nlines "));
    }

    [Fact]
    public void Groups_follow_search_file_and_kind_filters()
    {
        // The fifth argument is true only for Managed rows, which is what the HideReadOnly case
        // keeps.
        HostsPageRow Row(HostsRowSourceKind kind, string path, string address, params string[] names) =>
            new($"{kind}:{path}:{address}", kind, path, true, kind == HostsRowSourceKind.Managed, null, address, names, names, false, 1, null);
        HostsPageRow[] rows = [Row(HostsRowSourceKind.AddnHosts, "/b.hosts", "10.0.0.2", "b"), Row(HostsRowSourceKind.Managed, "/m.hosts", "10.0.0.1", "a"),
            Row(HostsRowSourceKind.SystemHosts, "/etc/hosts", "127.0.0.1", "localhost")];
        var projection = Get<IHostsPageProjectionService>();
        var all = new HostsPageQueryState("", HostsGroupingMode.Source, HostsSortMode.LineNumber, false, null, null);

        // Groups come out as managed, system, then addn-hosts, not in the order the rows were
        // given.
        Assert.Equal(new[] { "Managed hosts", "System hosts", "Additional hosts (addn-hosts)" }, projection.BuildGroups(rows, all).Select(g => g.Title));
        Assert.Equal(new[] { "/b.hosts" }, projection.BuildGroups(rows, all with { Search = "10.0.0.2" }).Select(g => g.Subtitle));
        // The path filter is matched without regard to case, so "/ETC/hosts" still finds
        // /etc/hosts.
        Assert.Equal(new[] { "/etc/hosts" }, projection.BuildGroups(rows, all with { SourcePathFilter = "/ETC/hosts" }).Select(g => g.Subtitle));
        Assert.Equal(new[] { "/m.hosts" }, projection.BuildGroups(rows, all with { HideReadOnly = true }).Select(g => g.Subtitle));
    }
}
