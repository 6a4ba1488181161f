/*
 * Checks how dnsmasq options become field descriptors for the editor, and the helpers around them.
 * The first test builds a config where cache-size comes only from the main file and cache-rr from
 * both the main and managed files. It then asks the descriptor provider for every section and
 * checks values, sources, validation messages and capability flags. The other tests check that
 * domain rules parse and format back to the same line, the hints and shell commands offered for
 * read-only values, and option help loaded from dnsmasq's own help output.
 */
using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.EffectiveConfig;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Readonly;
using DnsmasqWebUI.Infrastructure.Shell.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Tests.Editing;

public class DescriptorTests : TempConfigTree
{
    [Fact]
    public async Task Descriptors_carry_values_sources_and_the_option_rules()
    {
        // cache-size appears only in the main file, while cache-rr is split between the main file
        // and the managed file. So the assertions below see one single value and one list whose
        // items have mixed sources.
        Write("dnsmasq.conf", "cache-size=150", "cache-rr=A", "conf-file=" + ManagedConf);
        Write("managed/webui.conf", "cache-rr=TXT");
        // The status is copied with DnsmasqSupportsDnssec forced to false, so the dnssec field is
        // reported as capability-disabled however the installed dnsmasq was built.
        var status = (await Get<IStatusClient>().GetStatusAsync())! with { DnsmasqSupportsDnssec = false };
        // The All context yields every section, so Field below can look up any option by name
        // alone.
        var sections = Get<IEffectiveConfigDescriptorProvider>().GetBySection(status, EffectiveConfigViews.GetViewsForContext(EffectiveConfigContext.All));

        // Single finds the descriptor and also fails the test if an option appears in more than
        // one section.
        EffectiveConfigFieldDescriptor Field(string option) => sections.Values.SelectMany(d => d).Single(d => d.OptionName == option);
        var cacheSize = Assert.IsType<EffectiveIntegerConfigFieldDescriptor>(Field("cache-size"));
        Assert.Equal(150, cacheSize.GetValue());
        Assert.True(cacheSize.GetSource()!.IsReadOnly);
        // Validate returns null for an accepted value and a message otherwise: 300 is inside 0 to
        // int.MaxValue, -1 is below it and "lots" is not a whole number.
        Assert.Null(cacheSize.Validate(300));
        Assert.Equal("cache-size must be from 0 to 2147483647.", cacheSize.Validate(-1));
        Assert.Equal("cache-size must be a whole number.", cacheSize.Validate("lots"));

        var cacheRr = Assert.IsType<EffectiveMultiValueConfigFieldDescriptor>(Field("cache-rr"));
        // Items keep file order: the A entry from dnsmasq.conf comes first and is read-only, and
        // the TXT entry from the managed file comes second and is not.
        Assert.Equal(new[] { true, false }, cacheRr.GetItems()!.Select(i => i.Source!.IsReadOnly));
        // "A,T-X" is one item holding two types; A passes, but T-X is neither a name nor a decimal
        // number, so the item is rejected.
        Assert.Equal("cache-rr RR-type must be a name (e.g. A, TXT, ANY) or decimal number.", cacheRr.Validator!.ValidateItem("A,T-X", []));
        // The path check looks at the file system, and missing.hosts is never written.
        Assert.Equal($"{Root}/missing.hosts does not exist.", Field("addn-hosts").Validate(new List<string> { $"{Root}/missing.hosts" }));

        Assert.True(Field("dnssec").IsCapabilityDisabled);
        Assert.False(Field("dhcp-range").IsCapabilityDisabled);
        // The Hosts context narrows the views to the hosts section alone.
        Assert.Equal(["hosts"], EffectiveConfigViews.GetViewsForContext(EffectiveConfigContext.Hosts).Select(v => v.SectionId));
    }

    /// <summary>
    /// Each row gives a domain line, its scope, the part between the domain and an optional
    /// trailing "local", whether that flag is set, and the summary. In the second row "local" moves
    /// into the flag; in the third row the two addresses stay together and are summarised as a
    /// range.
    /// </summary>
    [Theory]
    [InlineData("lan", DomainRuleScope.Unconditional, "", false, "lan for all clients")]
    [InlineData("lan,192.168.1.0/24,local", DomainRuleScope.AddressRangeOrIp, "192.168.1.0/24", true, "lan for 192.168.1.0/24 (local)")]
    [InlineData("lan,10.0.0.1,10.0.0.9", DomainRuleScope.AddressRangeOrIp, "10.0.0.1,10.0.0.9", false, "lan for 10.0.0.1 – 10.0.0.9")]
    [InlineData("lan,eth0", DomainRuleScope.InterfaceName, "eth0", false, "lan on interface eth0")]
    public void Domain_rules_read_back_to_the_same_line(string line, DomainRuleScope scope, string middle, bool local, string summary)
    {
        var fields = DomainRuleFields.Parse(line);

        Assert.Equal((scope, middle, local, false), (fields.Scope, fields.MiddlePart, fields.AddLocalForRange, fields.IsRaw));
        // Rebuilding must give back the exact input, so parsing loses nothing for these forms.
        Assert.Equal(line, fields.ToConfigLine());
        Assert.Equal(summary, DomainRuleFields.FormatSummary(line));
        // An empty middle field fits no scope, so the line falls back to raw.
        Assert.True(DomainRuleFields.Parse("lan,,x").IsRaw);
    }

    [Fact]
    public void Read_only_help_gives_the_line_the_removal_and_the_override()
    {
        var source = new ConfigValueSource("/etc/dnsmasq.conf", 12, true);

        Assert.Equal("Set in /etc/dnsmasq.conf line 12. Edit that file to change it.", ReadonlyConfigCommandGenerator.GetEditFileHint(source));
        // Only the line number and the path go into the sed delete command; the option name is not
        // used.
        Assert.Equal("sudo sed -i '12d' '/etc/dnsmasq.conf'", ReadonlyConfigCommandGenerator.GetRemoveLineCommand(source, "cache-size"));
        Assert.Equal("cache-size=300", ReadonlyConfigCommandGenerator.GetOverrideLine("cache-size", 300, "/etc/dnsmasq.d/webui.conf"));
        // A true boolean gives the bare option name with no "=value".
        Assert.Equal("no-hosts", ReadonlyConfigCommandGenerator.GetOverrideLine("no-hosts", true, "/etc/dnsmasq.d/webui.conf"));
        Assert.Equal("…or remove it there and add this line to webui.conf:", ReadonlyConfigCommandGenerator.GetOverrideHint("cache-size", 300, "/etc/dnsmasq.d/webui.conf"));
        // With no managed file path there is nowhere to add an override, so the hint is empty.
        Assert.Equal("", ReadonlyConfigCommandGenerator.GetOverrideHint("cache-size", 300, null));
    }

    [Fact]
    public async Task Option_help_comes_from_dnsmasq_help()
    {
        // Uses /usr/sbin/dnsmasq when it exists and otherwise leaves the lookup to PATH; LoadAsync
        // fills the static tooltip and placeholder tables read below.
        await DnsmasqOptionHelp.LoadAsync(Get<IShellCommandRunner>(), File.Exists("/usr/sbin/dnsmasq") ? "/usr/sbin/dnsmasq" : "dnsmasq");

        Assert.StartsWith("Specify the size of the cache", DnsmasqOptionTooltips.Get("cache-size"));
        Assert.Equal("<integer>", DnsmasqOptionPlaceholders.Get("cache-size"));
        // no-hosts takes no argument, so it has no placeholder.
        Assert.Null(DnsmasqOptionPlaceholders.Get("no-hosts"));
        // Optional arguments, arguments with spaces and arguments cut off at the description.
        Assert.Equal("[=<intr>[,<intr>]]", DnsmasqOptionPlaceholders.Get("enable-tftp"));
        Assert.Equal("<bootp opts>", DnsmasqOptionPlaceholders.Get("dhcp-boot"));
        Assert.StartsWith("Specify host record", DnsmasqOptionTooltips.Get("dynamic-host"));
    }
}
