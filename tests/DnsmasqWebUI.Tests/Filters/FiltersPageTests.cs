/*
 * Renders the Filters page over a main file and a second file it includes. It then drives the
 * page's forms through bUnit and reads what landed in the edit session's draft. RenderPage waits
 * until the rule table has rows before any test acts on it. Pending returns the new value of an
 * option's only pending change, and Card finds a form card by its text. These tests never apply
 * the draft; they check only the draft and the page markup.
 */
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.Extensions.DependencyInjection;
using FiltersPage = DnsmasqWebUI.Components.Pages.Filters;

namespace DnsmasqWebUI.Tests.Filters;

public class FiltersPageTests : PageTestContext
{
    public FiltersPageTests()
    {
        Write("dnsmasq.conf", "port=15394", "address=/ads.test/0.0.0.0", "conf-file=" + ManagedConf);
        // One rule each for server, rebind-domain-ok and filter-rr.
        Write("webui.conf", "server=/corp.test/10.0.0.2", "rebind-domain-ok=lan", "filter-rr=SRV,HTTPS");
    }

    private IRenderedComponent<FiltersPage> RenderPage()
    {
        var page = Render<FiltersPage>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("table tbody tr")), TimeSpan.FromSeconds(10));
        return page;
    }

    /// <summary>
    /// NewValue is an object and must be cast; Single fails if the option has no pending change or
    /// more than one.
    /// </summary>
    private IEnumerable<string> Pending(string option) =>
        (IEnumerable<string>)Services.GetRequiredService<IEffectiveConfigEditSession>().Draft.PendingChanges
            .OfType<PendingOptionChange>().Single(c => c.OptionName == option).NewValue!;

    private static AngleSharp.Dom.IElement Card(IRenderedComponent<FiltersPage> page, string text) =>
        page.FindAll(".card").First(c => c.TextContent.Contains(text));

    [Fact]
    public void Rules_of_every_file_show_with_summary_and_source()
    {
        var page = RenderPage();

        var rows = page.FindAll("table tbody tr").Select(r => r.TextContent).ToList();
        Assert.Contains(rows, r => r.Contains("ads.test → 0.0.0.0") && r.Contains("dnsmasq.conf:2") && r.Contains("read-only"));
        Assert.Contains(rows, r => r.Contains("Send corp.test to 10.0.0.2") && r.Contains("webui.conf:1"));
        Assert.Contains(rows, r => r.Contains("Allow private answers for lan"));
    }

    [Fact]
    public void Blocking_rules_come_from_the_guided_form_or_raw_and_an_incomplete_one_is_refused()
    {
        var page = RenderPage();
        // The card is looked up again on every call, because a re-render replaces the elements
        // found earlier.
        var addRule = () => Card(page, "Edit as raw").QuerySelectorAll("button").Single(b => b.TextContent.Contains("Add rule"));
        // Adding with an empty form shows a validation message and adds nothing.
        addRule().Click();
        page.WaitForAssertion(() => Assert.Contains("Enter a valid address rule.", page.Markup));

        // With only a domain entered, the default response gives "/tracker.test/#".
        Act(page, () => Card(page, "Edit as raw").QuerySelector("input[placeholder='example.com']")!.Input("tracker.test"));
        addRule().Click();
        // The checkbox switches the card to raw input, where the whole line is typed.
        Act(page, () => Card(page, "Edit as raw").QuerySelector("input[type=checkbox]")!.Change(true));
        Act(page, () => Card(page, "Edit as raw").QuerySelector("input[placeholder='/example.com/#']")!.Input("/spy.test/127.0.0.2"));
        addRule().Click();

        // The pending list starts with the existing rule and then holds the new rules in the order
        // added.
        page.WaitForAssertion(() => Assert.Equal(new[] { "/ads.test/0.0.0.0", "/tracker.test/#", "/spy.test/127.0.0.2" }, Pending("address")));
        page.WaitForAssertion(() => Assert.True(Services.GetRequiredService<IEffectiveConfigEditSession>().Ui.IsEditMode));
    }

    [Fact]
    public void Split_dns_rules_are_added_in_each_mode_and_change_option_with_their_mode()
    {
        var page = RenderPage();
        var card = () => Card(page, "Rule type");
        Act(page, () => card().QuerySelector("input[placeholder='corp.local']")!.Input("home.arpa"));
        // The upstream carries a port after "#", and it is kept in the written line.
        Act(page, () => card().QuerySelector("input[placeholder*='10.0.0.2']")!.Input("127.0.0.1#5353"));
        card().QuerySelectorAll("button").Single(b => b.TextContent.Contains("Add rule")).Click();
        page.WaitForAssertion(() => Assert.Equal(new[] { "/corp.test/10.0.0.2", "/home.arpa/127.0.0.1#5353" }, Pending("server")));

        page.FindAll("table tbody tr").Single(r => r.TextContent.Contains("corp.test")).QuerySelectorAll("button").First(b => b.TextContent.Contains("Edit")).Click();
        // The third radio button sets LocalOnly. Saving then moves the rule out of the server list
        // and into the local option.
        Act(page, () => card().QuerySelectorAll("input[type=radio]")[2].Change("LocalOnly"));
        card().QuerySelectorAll("button").First(b => b.ClassName!.Contains("btn-primary")).Click();

        page.WaitForAssertion(() => Assert.Equal(new[] { "/home.arpa/127.0.0.1#5353" }, Pending("server")));
        page.WaitForAssertion(() => Assert.Equal(new[] { "/corp.test/" }, Pending("local")));
    }

    [Fact]
    public void Simple_lists_take_new_entries()
    {
        var page = RenderPage();
        // This local Card hides the static one and matches a card by the exact text of its code
        // element, which is the option name.
        AngleSharp.Dom.IElement Card(string code) => page.FindAll(".card").First(c => c.QuerySelector("code")?.TextContent == code);
        void Add(string code, params string[] values)
        {
            // Fills the card's inputs in order, then clicks its last button to add the entry.
            for (var i = 0; i < values.Length; i++)
                Act(page, () => Card(code).QuerySelectorAll("input")[i].Change(values[i]));
            Act(page, () => Card(code).QuerySelectorAll("button").Last().Click());
        }

        Add("bogus-nxdomain", "10.9.9.9");
        // The two alias inputs are joined with a comma.
        Add("alias", "10.9.9.7", "10.9.9.6");
        // The ipset domain and set name are written as "/ads.test/blocked".
        Add("ipset", "ads.test", "blocked");

        page.WaitForAssertion(() => Assert.Equal(new[] { "10.9.9.9" }, Pending("bogus-nxdomain")));
        page.WaitForAssertion(() => Assert.Equal(new[] { "10.9.9.7,10.9.9.6" }, Pending("alias")));
        page.WaitForAssertion(() => Assert.Equal(new[] { "/ads.test/blocked" }, Pending("ipset")));
    }

    [Fact]
    public void Filter_rr_rules_show_write_and_edit_their_rr_types()
    {
        var page = RenderPage();
        var row = () => page.FindAll("table tbody tr").Single(r => r.TextContent.Contains("Filter SRV, HTTPS records"));
        row().QuerySelectorAll("button").First(b => b.TextContent.Contains("Edit")).Click();
        // Opening the rule for editing puts its types back joined by a comma with no space.
        page.WaitForAssertion(() => Assert.Equal("SRV,HTTPS", Card(page, "filter-rr").QuerySelector("input")!.GetAttribute("value")));

        Act(page, () => Card(page, "filter-rr").QuerySelector("input")!.Change("AAAA"));
        Act(page, () => Card(page, "filter-rr").QuerySelector("button")!.Click());

        page.WaitForAssertion(() => Assert.Equal(new[] { "AAAA" }, Pending("filter-rr")));
    }

    [Fact]
    public void Editing_and_removing_a_rule_change_its_line_and_a_rule_changed_meanwhile_is_refused()
    {
        var page = RenderPage();
        // The second button of the row removes the rule, leaving an empty pending list.
        page.FindAll("table tbody tr").Single(r => r.TextContent.Contains("Allow private answers")).QuerySelectorAll("button")[1].Click();
        page.WaitForAssertion(() => Assert.Empty(Pending("rebind-domain-ok")));

        page.FindAll("table tbody tr").Single(r => r.TextContent.Contains("corp.test")).QuerySelectorAll("button").First(b => b.TextContent.Contains("Edit")).Click();
        var editor = Services.GetRequiredService<IEffectiveConfigPageEditor>();
        // While the corp.test rule is open in the form, the server list is replaced behind it.
        // Saving the form then finds its rule gone and shows a refusal.
        Act(page, () => editor.ReplaceMultiValues(null, editor.Field("resolver", "server"), ["/other.test/10.0.0.3"]));
        Card(page, "Rule type").QuerySelectorAll("button").First(b => b.ClassName!.Contains("btn-primary")).Click();

        page.WaitForAssertion(() => Assert.Contains("This rule changed while you were editing it.", page.Markup));
    }
}
