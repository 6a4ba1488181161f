/*
 * Renders the Hosts page through bunit over a temporary config tree with expand-hosts, domain=lan
 * and two addn-hosts files, one of them the managed hosts file. The tests check that rows are
 * grouped by file with their expanded names, that a warning replaces editing when dnsmasq does not
 * load the managed file, and that adding, editing, removing and cancelling act on the edit
 * session's draft. RenderPage waits for the add button, which appears only once the page has
 * loaded and the managed file can be edited. ManagedDraft reads the draft back as "address names"
 * strings for comparison.
 */
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using HostsPage = DnsmasqWebUI.Components.Pages.Hosts;

namespace DnsmasqWebUI.Tests.Hosts;

public class HostsPageTests : PageTestContext
{
    /// <summary>
    /// xUnit builds a new instance for every test, so these files are written fresh before each
    /// test runs, and a test may overwrite any of them before rendering.
    /// </summary>
    public HostsPageTests()
    {
        // Listing the managed file under addn-hosts makes dnsmasq load it, and expand-hosts with
        // domain=lan is what turns "nas" into "nas.lan" in the first test.
        Write("dnsmasq.conf", "port=15395", "expand-hosts", "domain=lan", "addn-hosts=" + Path.Combine(Root, "extra.hosts"), "addn-hosts=" + ManagedHosts);
        Write("extra.hosts", "192.168.1.10 nas");
        // The "# managed" line is passthrough and is dropped by ManagedDraft, and the inline
        // comment is expected to show as "living room" in the row.
        Write("webui.hosts", "# managed", "192.168.1.20 tv # living room", "192.168.1.21 radio");
    }

    private IRenderedComponent<HostsPage> RenderPage()
    {
        var page = Render<HostsPage>();
        // The page fills in asynchronously, so this retries for up to ten seconds; the warning
        // test shows the button is absent when the managed file is not loaded.
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".hosts-add-slot-btn")), TimeSpan.FromSeconds(10));
        return page;
    }

    private IReadOnlyList<string> ManagedDraft() =>
        Services.GetRequiredService<IEffectiveConfigEditSession>().Draft.ManagedHostsDraft!.NewEntries
            .Where(e => !e.IsPassthrough).Select(e => $"{e.Address} {string.Join(' ', e.Names)}").ToList();

    [Fact]
    public void Entries_show_grouped_by_file_with_their_expanded_names()
    {
        var page = RenderPage();

        Assert.Contains("Managed hosts", page.Markup);
        Assert.Contains("Additional hosts (addn-hosts)", page.Markup);
        var nas = page.FindAll("tr").Single(r => r.TextContent.Contains("192.168.1.10"));
        // Both the plain name and the expand-hosts form with the "lan" domain are expected in the
        // row for the addn-hosts entry.
        Assert.Contains("nas, nas.lan", nas.TextContent);
        Assert.Contains("living room", page.FindAll("tr").Single(r => r.TextContent.Contains("192.168.1.20")).TextContent);
    }

    [Fact]
    public void The_managed_hosts_file_not_loaded_by_dnsmasq_gives_the_warning()
    {
        // Replaces the main file written by the constructor; with no-hosts and no addn-hosts line,
        // dnsmasq loads no file the page can edit.
        Write("dnsmasq.conf", "port=15395", "no-hosts");

        var page = Render<HostsPage>();

        page.WaitForAssertion(() => Assert.Contains($"dnsmasq does not load {ManagedHosts}", page.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains("no-hosts is set", page.Markup);
        Assert.Empty(page.FindAll(".hosts-add-slot-btn"));
    }

    [Fact]
    public void Adding_a_host_puts_it_in_the_draft_and_an_invalid_one_asks_first()
    {
        var page = RenderPage();
        Act(page, () => page.Find(".hosts-add-slot-btn").Click());
        page.WaitForElements("tr input");
        // Kept as a lambda so each use queries again, since every re-render can replace the input
        // elements.
        var inputs = () => page.FindAll("tr input");
        // "10.0.0" has only three parts, so saving opens the error modal instead of adding the
        // row.
        Act(page, () => inputs()[0].Input("10.0.0"));
        Act(page, () => inputs()[1].Input("media"));
        Act(page, () => page.Find(".hosts-managed-action-btn--save").Click());
        page.WaitForAssertion(() => Assert.Contains("'10.0.0' is not an IPv4 or IPv6 address.", page.Find(".modal").TextContent));

        // "Keep editing" closes the modal and leaves the typed values in place for correction.
        page.FindAll(".modal-footer button").Single(b => b.TextContent.Contains("Keep editing")).Click();
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".modal")));
        Act(page, () => inputs()[0].Input("192.168.1.50"));
        Act(page, () => page.Find(".hosts-managed-action-btn--save").Click());

        // The new host is expected after the two read from the file, and the session is expected
        // to switch to edit mode.
        page.WaitForAssertion(() => Assert.Equal(new[] { "192.168.1.20 tv", "192.168.1.21 radio", "192.168.1.50 media" }, ManagedDraft()));
        page.WaitForAssertion(() => Assert.True(Services.GetRequiredService<IEffectiveConfigEditSession>().Ui.IsEditMode));
    }

    [Fact]
    public void Editing_and_removing_hosts_change_the_draft()
    {
        var page = RenderPage();
        // A double-click opens the row for editing; input 1 holds the names.
        page.FindAll("tr").Single(r => r.TextContent.Contains("192.168.1.20")).DoubleClick();
        // Comma-separated names become two names, so the draft line reads "tv screen".
        page.WaitForAssertion(() => page.FindAll("tr input")[1].Input("tv, screen"));
        Act(page, () => page.Find(".hosts-managed-action-btn--save").Click());
        page.WaitForAssertion(() => Assert.Equal(new[] { "192.168.1.20 tv screen", "192.168.1.21 radio" }, ManagedDraft()));

        // A single click selects the row, which brings up the remove button; removal then asks for
        // confirmation through the modal's danger button.
        page.WaitForAssertion(() => page.FindAll("tr").Single(r => r.TextContent.Contains("192.168.1.21")).Click());
        page.WaitForElement(".hosts-managed-action-btn--remove").Click();
        page.WaitForElement(".modal-footer .btn-danger").Click();

        page.WaitForAssertion(() => Assert.Equal(new[] { "192.168.1.20 tv screen" }, ManagedDraft()));
    }

    [Fact]
    public void Cancel_on_a_row_read_from_the_file_keeps_it()
    {
        var page = RenderPage();
        page.FindAll("tr").Single(r => r.TextContent.Contains("192.168.1.21")).DoubleClick();
        page.WaitForAssertion(() => page.FindAll("tr input")[1].Input("changed"));

        // Cancel drops the change, so no inputs remain and the row still shows "radio" from the
        // file.
        Act(page, () => page.Find(".hosts-managed-action-btn--cancel").Click());

        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tr input")));
        Assert.Contains("radio", page.FindAll("tr").Single(r => r.TextContent.Contains("192.168.1.21")).TextContent);
    }
}
