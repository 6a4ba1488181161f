/*
 * Drives the DNS records page through its buttons and editor panel, and checks both the rendered
 * rows and the pending changes in the edit session's draft. Read-only lines come from dnsmasq.conf
 * and the editable txt-record from webui.conf. Adding, editing or removing a record turns into a
 * pending change that holds the option's full list of values.
 */
using DnsmasqWebUI.Components.Pages;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.Extensions.DependencyInjection;

namespace DnsmasqWebUI.Tests.DnsRecords;

public class DnsRecordsPageTests : PageTestContext
{
    public DnsRecordsPageTests()
    {
        Write("dnsmasq.conf", "port=15396", "conf-file=" + ManagedConf, "cname=gw.lan,router.lan", "host-record=router.lan,192.168.1.1");
        Write("webui.conf", "txt-record=lan,\"hello\"");
    }

    private IRenderedComponent<DnsmasqWebUI.Components.Pages.DnsRecords> RenderPage()
    {
        var page = Render<DnsmasqWebUI.Components.Pages.DnsRecords>();
        // Rows come from background loading, so the test waits until at least one is rendered.
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("table tbody tr")), TimeSpan.FromSeconds(10));
        return page;
    }

    /// <summary>
    /// Collapses spaces and newlines so the row text can be matched as single-spaced words.
    /// </summary>
    private IReadOnlyList<string> Rows(IRenderedComponent<DnsmasqWebUI.Components.Pages.DnsRecords> page) =>
        page.FindAll("table tbody tr").Select(r => string.Join(" ", r.TextContent.Split((char[])[' ', '\n'], StringSplitOptions.RemoveEmptyEntries))).ToList();

    /// <summary>
    /// Single throws unless exactly one pending change exists for the option.
    /// </summary>
    private PendingOptionChange Pending(string option) =>
        Services.GetRequiredService<IEffectiveConfigEditSession>().Draft.PendingChanges.OfType<PendingOptionChange>().Single(c => c.OptionName == option);

    [Fact]
    public void Table_lists_every_record_with_source_and_edit_only_for_editable_lines()
    {
        var page = RenderPage();

        var rows = Rows(page);
        Assert.Equal(3, rows.Count);
        Assert.Contains(rows, r => r.StartsWith("cname gw.lan → router.lan") && r.Contains("dnsmasq.conf:3") && r.Contains("read-only"));
        Assert.Contains(rows, r => r.StartsWith("txt-record") && r.Contains("webui.conf:1"));
        var buttons = page.FindAll("table tbody tr").Select(r => r.QuerySelector("button")!.HasAttribute("disabled")).ToList();
        // The two rows from dnsmasq.conf have disabled edit buttons, and the txt-record from
        // webui.conf has an enabled one.
        Assert.Equal(new[] { true, true, false }, buttons);
    }

    [Fact]
    public void Adding_a_cname_through_its_editor_makes_a_draft_row_and_a_pending_change()
    {
        var page = RenderPage();
        // The outline class picks the add button out of the other elements labelled CNAME.
        page.FindAll("button").First(b => b.TextContent.Trim() == "CNAME" && b.ClassName!.Contains("btn-outline")).Click();
        // Looks the panel up again on each call, so a re-render cannot leave the test holding a
        // stale element.
        var panel = () => page.WaitForElement(".dns-record-editor-panel");

        // Saving the empty form must show the required-fields message and not add a row.
        Act(page, () => panel().QuerySelector("button.btn-primary")!.Click());
        page.WaitForAssertion(() => Assert.Contains("At least one alias and a target are required.", panel().TextContent));

        Act(page, () => panel().QuerySelectorAll("input")[0].Input("www.lan"));
        Act(page, () => panel().QuerySelectorAll("input")[1].Input("router.lan"));
        Act(page, () => panel().QuerySelector("button.btn-primary")!.Click());

        page.WaitForAssertion(() => Assert.Contains(Rows(page), r => r.StartsWith("cname www.lan → router.lan") && r.Contains("draft")));
        // The pending value lists the read-only cname as well as the new one.
        page.WaitForAssertion(() => Assert.Equal(new[] { "gw.lan,router.lan", "www.lan,router.lan" }, (IEnumerable<string>)Pending("cname").NewValue!));
        page.WaitForAssertion(() => Assert.True(Services.GetRequiredService<IEffectiveConfigEditSession>().Ui.IsEditMode));
    }

    [Fact]
    public void A_cname_identical_to_a_read_only_one_shows_as_a_draft_row_with_the_duplicate_warning()
    {
        var page = RenderPage();
        page.FindAll("button").First(b => b.TextContent.Trim() == "CNAME" && b.ClassName!.Contains("btn-outline")).Click();
        var panel = () => page.WaitForElement(".dns-record-editor-panel");
        Act(page, () => panel().QuerySelectorAll("input")[0].Input("gw.lan"));
        Act(page, () => panel().QuerySelectorAll("input")[1].Input("router.lan"));
        Act(page, () => panel().QuerySelector("button.btn-primary")!.Click());

        // Two matching rows carry the warning: the read-only original and the new draft.
        page.WaitForAssertion(() => Assert.Equal(2, Rows(page).Count(r => r.StartsWith("cname gw.lan → router.lan") && r.Contains("Duplicate cname line."))));
        Assert.Contains(Rows(page), r => r.StartsWith("cname gw.lan") && r.Contains("draft"));
    }

    [Fact]
    public void Editing_and_removing_an_editable_record_replace_its_line()
    {
        var page = RenderPage();
        page.FindAll("table tbody tr").Single(r => r.TextContent.Contains("txt-record")).QuerySelector("button")!.Click();
        // The second input holds the text value, after the name "lan".
        page.WaitForElement(".dns-record-editor-panel").QuerySelectorAll("input")[1].Input("\"bye\"");
        Act(page, () => page.Find(".dns-record-editor-panel button.btn-primary").Click());
        page.WaitForAssertion(() => Assert.Equal(new[] { "lan,\"bye\"" }, (IEnumerable<string>)Pending("txt-record").NewValue!));

        // The editor must close before the row's second button, the remove button, is used.
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".dns-record-editor-panel")));
        page.FindAll("table tbody tr").Single(r => r.TextContent.Contains("txt-record")).QuerySelectorAll("button")[1].Click();

        // Removing the only txt-record leaves an empty list and not a missing change.
        page.WaitForAssertion(() => Assert.Empty((IEnumerable<string>)Pending("txt-record").NewValue!));
    }

    [Fact]
    public void Mx_defaults_are_applied_to_the_draft()
    {
        var page = RenderPage();
        Act(page, () => page.Find(".dns-mx-defaults input").Input("mx.lan"));
        // The second checkbox is the one that becomes the selfmx change asserted below.
        Act(page, () => page.FindAll(".dns-mx-defaults input[type=checkbox]")[1].Change(true));

        page.FindAll("button").Single(b => b.TextContent.Contains("Apply MX defaults")).Click();

        page.WaitForAssertion(() => Assert.Equal("mx.lan", Pending("mx-target").NewValue));
        page.WaitForAssertion(() => Assert.Equal(true, Pending("selfmx").NewValue));
    }
}
