/*
 * Unit tests of the form models and field parsers behind the Filters page, using no services or
 * files. Each loads a config value into a model or record and checks that the same line comes
 * back. Where a form is incomplete or wrong, the tests check that no line comes back.
 */
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.Filters;
using DnsmasqWebUI.Models.Filters;

namespace DnsmasqWebUI.Tests.Filters;

public class FilterRulesTests
{
    /// <summary>
    /// "/nx.test/" cannot be shown in the guided form, so it loads in raw mode but still writes
    /// back unchanged.
    /// </summary>
    [Theory]
    [InlineData("/ads.test/#", false, "/ads.test/#")]
    [InlineData("/#/0.0.0.0", false, "/#/0.0.0.0")]
    [InlineData("/a.test/b.test/10.0.0.1", false, "/a.test/b.test/10.0.0.1")]
    [InlineData("/nx.test/", true, "/nx.test/")]
    public void Address_rules_load_into_the_form_and_back(string raw, bool rawMode, string line)
    {
        var model = new AddressEditorModel();
        model.LoadFrom(raw);

        Assert.Equal(rawMode, model.RawMode);
        Assert.Equal(line, model.ToFields().ToConfigLine());
    }

    [Fact]
    public void An_empty_or_wrong_address_form_gives_no_line()
    {
        var model = new AddressEditorModel();
        // An untouched form produces no line, and so does a specific-IP response whose value is
        // not an IP.
        Assert.Null(model.ToFields().ToConfigLine());
        model.DomainPath = "ads.test";
        model.ResponseMode = AddressResponseMode.SpecificIp;
        model.ResponseValue = "not-an-ip";
        Assert.Null(model.ToFields().ToConfigLine());
    }

    [Fact]
    public void Split_dns_lines_follow_their_mode()
    {
        var model = new SplitDnsEditorModel();
        model.LoadFromServerValue("/corp.test/");
        // A server value with a domain and no upstream loads as a LocalOnly rule.
        Assert.Equal((SplitDnsRuleMode.LocalOnly, "/corp.test/"), (model.Mode, model.TryBuildConfigLine()));
        model.LoadFromRevServerValue("192.168.0.0/16,10.0.0.1");
        Assert.Equal("192.168.0.0/16,10.0.0.1", model.TryBuildConfigLine());
        model.Mode = SplitDnsRuleMode.Forward;
        model.UpstreamServer = "";
        // Forward mode needs an upstream server, so an empty one gives no line.
        Assert.Null(model.TryBuildConfigLine());
    }

    [Fact]
    public void List_values_split_into_their_fields_or_stay_raw()
    {
        // Domains stay joined by "/" and set names stay comma-separated; a value with no slash is
        // kept raw.
        Assert.Equal(new IpsetRuleFields("a.test/b.test", "set1,set2", false), IpsetRuleFields.Parse("/a.test/b.test/set1,set2"));
        Assert.True(IpsetRuleFields.Parse("noslash").IsRaw);
        Assert.Equal(new AliasRuleFields("10.0.0.1-10.0.0.9", "192.168.0.1,255.255.255.0", false), AliasRuleFields.Parse("10.0.0.1-10.0.0.9,192.168.0.1,255.255.255.0"));
        Assert.Equal(new ConnmarkAllowlistRuleFields("0x1/0xff", "a.test/b.test", false), ConnmarkAllowlistRuleFields.Parse("0x1/0xff,a.test/b.test"));
        // Spaces after the commas are trimmed from each record type.
        Assert.Equal(new[] { "SRV", "HTTPS" }, FilterRrRuleFields.Parse("SRV, HTTPS").RecordTypes);
    }
}
