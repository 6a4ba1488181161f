/*
 * Renders the dnsmasq home page and its sections over a temporary config tree and checks them
 * against the real dnsmasq. Most tests wait with timeouts, because status and values arrive after
 * the first render. The tests check the version badge, file load order, read-only and editable
 * values, and options disabled by a wrapper script. They also cover editing and saving, where
 * popovers are placed, reload with status refresh, and the log tails.
 */
using DnsmasqWebUI.Components.Dnsmasq.AppLogs;
using DnsmasqWebUI.Components.Dnsmasq.Logs;
using DnsmasqWebUI.Components.Dnsmasq.Status;
using DnsmasqWebUI.Components.EffectiveConfig;
using DnsmasqWebUI.Components.Pages;
using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Logs.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using DnsmasqWebUI.Models.Config;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using System.Globalization;
using System.Reflection;

namespace DnsmasqWebUI.Tests.Home;

/// <summary>
/// The "/" page and its sections over a temporary config tree and the real dnsmasq.
/// </summary>
public class HomePageTests : PageTestContext
{
    public HomePageTests()
    {
        File.WriteAllLines(MainConf, ["port=15397", "cache-size=500", $"log-facility={Root}/dnsmasq.log", $"conf-dir={Root}/conf.d", "conf-file=" + ManagedConf]);
        Directory.CreateDirectory(Path.Combine(Root, "conf.d"));
        File.WriteAllLines(Path.Combine(Root, "conf.d", "records.conf"), ["cname=gw.lan,router.lan"]);
        File.WriteAllLines(ManagedConf, ["local-ttl=30", "log-queries"]);
        File.WriteAllLines(Path.Combine(Root, "dnsmasq.log"), Enumerable.Range(1, 30).Select(i => $"log line {i}"));
    }

    [Fact]
    public void Page_shows_version_files_in_load_order_and_the_effective_values()
    {
        var page = Render<Dnsmasq>();

        page.WaitForAssertion(() => Assert.Contains("Service configuration", page.Markup), TimeSpan.FromSeconds(10));
        var version = page.Find("a[title^='Minimum required']");
        Assert.Matches(@"dnsmasq 2\.\d+", version.TextContent.Trim());
        Assert.Equal("Minimum required by this UI: 2.80. Supported.", version.GetAttribute("title"));
        Assert.Equal(new[] { "main", "confdir", "managed" }, page.FindAll(".config-file-list .badge").Select(b => b.TextContent.Trim()));
        // Three files: the main file, records.conf from conf.d and the managed file.
        Assert.Contains("Show all (3 files)", page.Markup);
        var cacheSize = page.FindAll("li.ec-field").Single(li => li.TextContent.Contains("cache-size:"));
        Assert.Contains("500", cacheSize.TextContent);
        Assert.Contains("readonly", cacheSize.TextContent);
        Assert.Contains("editable", page.FindAll("li.ec-field").Single(li => li.TextContent.Contains("local-ttl:")).TextContent);
        // A bare flag in the managed file shows as On.
        Assert.StartsWith("On", page.FindAll("li.ec-field").Single(li => li.TextContent.Contains("log-queries:")).QuerySelector(".ec-field-value")!.TextContent);
    }

    [Fact]
    public void Options_of_a_feature_that_dnsmasq_lacks_show_disabled_with_the_reason()
    {
        // The script answers --version with build options that include no-DHCP and passes every
        // other call to the real dnsmasq.
        DnsmasqPath = Write("dnsmasq-no-dhcp", "#!/bin/sh",
            "[ \"$1\" = --version ] && { echo 'Dnsmasq version 2.90'; echo 'Compile time options: IPv6 no-DHCP DNSSEC'; exit 0; }",
            "exec /usr/sbin/dnsmasq \"$@\"");
        // The script has to be executable before the app runs it.
        File.SetUnixFileMode(DnsmasqPath, UnixFileMode.UserRead | UnixFileMode.UserExecute);

        var page = Render<Dnsmasq>();

        page.WaitForAssertion(() => Assert.Contains("Service configuration", page.Markup));
        foreach (var option in new[] { "dhcp-leasefile:", "dhcp-range:" })
        {
            var badge = page.FindAll("li.ec-field").Single(li => li.TextContent.Contains(option)).QuerySelectorAll("[title]")
                .Single(e => e.TextContent.Trim() == "disabled");
            Assert.StartsWith("Your dnsmasq was built without DHCP support", badge.GetAttribute("title"));
        }
    }

    [Fact]
    public void Editing_a_value_and_saving_writes_the_managed_file()
    {
        var page = Render<Dnsmasq>();
        page.WaitForAssertion(() => Assert.Contains("Service configuration", page.Markup), TimeSpan.FromSeconds(10));

        // The Edit button turns on edit mode; the row's "editable" button then opens its input.
        Act(page, () => page.Find("button[aria-label='Edit']").Click());
        var row = () => page.FindAll("li.ec-field").Single(li => li.TextContent.Contains("local-ttl:"));
        page.WaitForAssertion(() => row().QuerySelectorAll("button").Single(b => b.TextContent.Trim() == "editable").Click());
        page.WaitForAssertion(() => Assert.NotNull(row().QuerySelector("input")));
        Act(page, () => row().QuerySelector("input")!.Input("90"));
        // Leaving the input commits the value to the draft, and the row then shows pending.
        Act(page, () => row().QuerySelector("input")!.FocusOut());
        page.WaitForAssertion(() => Assert.Contains("pending", row().TextContent));

        Act(page, () => page.Find("button[aria-label='Save']").Click());
        // The toolbar Save opens a dialog, and its own Save confirms the write.
        page.WaitForAssertion(() => page.FindAll(".modal-footer button").Single(b => b.TextContent.Contains("Save")).Click());

        page.WaitForAssertion(() => Assert.Contains("local-ttl=90", File.ReadAllLines(ManagedConf)), TimeSpan.FromSeconds(10));
        page.WaitForAssertion(() => Assert.Contains("Config saved and dnsmasq reloaded.",
            Services.GetRequiredService<INotificationService>().GetSnapshot().Select(n => n.Message)), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void Fields_open_at_their_value_and_an_edited_row_keeps_its_place_when_a_row_above_is_removed()
    {
        // The managed file is replaced before rendering, giving a user value, a flag and three
        // domain rules.
        File.WriteAllLines(ManagedConf, ["user=nobody", "log-queries", "domain=a.lan", "domain=b.lan", "domain=c.lan"]);
        var page = Render<Dnsmasq>();
        page.WaitForAssertion(() => Assert.Contains("Service configuration", page.Markup), TimeSpan.FromSeconds(10));
        Act(page, () => page.Find("button[aria-label='Edit']").Click());
        AngleSharp.Dom.IElement Row(string option) => page.FindAll("li.ec-field").Single(li => li.QuerySelector("strong")?.TextContent == option);
        void Click(string option, string text, int index = 0) => Act(page, () => Row(option).QuerySelectorAll("button").Where(b => b.TextContent.Trim() == text).ElementAt(index).Click());

        Click("user:", "editable");
        Act(page, () => Row("user:").QuerySelector("input")!.Input("root"));
        // Cancel drops the typed value, so reopening shows the saved "nobody" again.
        Click("user:", "cancel");
        Click("user:", "editable");
        Assert.Equal("nobody", Row("user:").QuerySelector("input")!.GetAttribute("value"));
        Click("user:", "cancel");
        Click("log-queries:", "editable");
        Assert.Equal("on", Row("log-queries:").QuerySelector("select")!.GetAttribute("value"));
        Click("log-queries:", "cancel");

        // Two domain rows are opened, the first opened one is removed and the other is saved as
        // d.lan. The final list shows d.lan in b.lan's place, after a.lan above it was removed.
        Click("domain:", "editable");
        Click("domain:", "editable", 1);
        Click("domain:", "remove");
        Act(page, () => Row("domain:").QuerySelector("input[placeholder^='e.g. home']")!.Input("d.lan"));
        Click("domain:", "save");
        Assert.Equal(new[] { "d.lan for all clients", "c.lan for all clients" }, Row("domain:").QuerySelectorAll(".ec-field-value-item").Select(e => e.TextContent));
    }

    [Fact]
    public async Task Popovers_show_the_read_only_lines_and_the_option_help_of_dnsmasq_under_their_anchor()
    {
        // An in-process app uses the same dnsmasq path, and the page's named HttpClient is routed
        // to its test server.
        await using var app = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseSetting("Application:DnsmasqPath", DnsmasqPath));
        Services.AddHttpClient("DnsmasqWebUI.Api", c => c.BaseAddress = app.Server.BaseAddress).ConfigurePrimaryHttpMessageHandler(() => app.Server.CreateHandler());
        // Each popover measures its anchor at fractional coordinates, on a server whose culture
        // writes a decimal comma.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        var module = JSInterop.SetupModule("./js/config-option-help.js");
        foreach (var popover in new[] { typeof(ReadonlyEditPopover), typeof(ConfigOptionHelpModal) })
        {
            // Each popover has a private nested BoundingRect type. Reflection builds the generic
            // Setup for getAnchorRect with that type and sets its result to a rect with fractional
            // values.
            var rect = popover.GetNestedType("BoundingRect", BindingFlags.NonPublic)!;
            var measure = typeof(BunitJSInteropSetupExtensions).GetMethod("Setup", 1, [typeof(BunitJSInterop), typeof(string), typeof(InvocationMatcher)])!
                .MakeGenericMethod(rect).Invoke(null, [module, "getAnchorRect", (InvocationMatcher)(_ => true)])!;
            measure.GetType().GetMethod("SetResult")!.Invoke(measure, [Activator.CreateInstance(rect, 100.0, 30.25, 120.5, 50.0, 20.5)]);
        }
        var page = Render<Dnsmasq>();
        page.WaitForAssertion(() => Assert.Contains("Service configuration", page.Markup));
        Act(page, () => page.Find("button[aria-label='Edit']").Click());
        var row = () => page.FindAll("li.ec-field").Single(li => li.TextContent.Contains("cache-size:"));

        Act(page, () => row().QuerySelectorAll("button").Single(b => b.TextContent.Trim() == "readonly").Click());
        page.WaitForAssertion(() => Assert.Contains($"sudo sed -i '2d' '{MainConf}'", page.Find("[id^='ec-readonly-popover-']").TextContent));
        Assert.Contains("cache-size=500", page.Find("[id^='ec-readonly-popover-']").TextContent);
        // The style must use decimal points even under de-DE, and it must make the popover
        // visible.
        page.WaitForAssertion(() => Assert.Contains("top: 124.5px; left: 30.25px; visibility: visible;", page.Find("[id^='ec-readonly-popover-']").GetAttribute("style")));

        Act(page, () => row().QuerySelector(".ec-field-label-help")!.Click());
        // The help shows the option with its placeholder taken from dnsmasq's help output.
        page.WaitForAssertion(() => Assert.Contains("--cache-size=<integer>", page.Find("[id^='config-option-help-popover-']").TextContent));
        Assert.Contains("Specify the size of the cache", page.Find("[id^='config-option-help-popover-']").TextContent);
        page.WaitForAssertion(() => Assert.Contains("top: 124.5px; left: 30.25px; visibility: visible;", page.Find("[id^='config-option-help-popover-']").GetAttribute("style")));

        // Without an anchor to measure, the help shows where it is laid out.
        var help = Render<ConfigOptionHelpModal>(p => p.Add(m => m.Visible, true).Add(m => m.HelpKey, "port"));
        help.WaitForAssertion(() => Assert.Equal("visibility: visible;", help.Find("[id^='config-option-help-popover-']").GetAttribute("style")));
    }

    [Fact]
    public void Reload_button_runs_the_reload_command_and_tells_the_result()
    {
        var page = Render<Dnsmasq>();
        page.WaitForAssertion(() => page.FindAll("button").Single(b => b.TextContent.Contains("Reload config")).Click(), TimeSpan.FromSeconds(10));

        // Exactly one notification is expected: a success with id 1 and the text "Reloaded.".
        page.WaitForAssertion(() => Assert.Equal(new NotificationItem(1, NotificationKind.Success, "Reloaded."),
            Services.GetRequiredService<INotificationService>().GetSnapshot().Single()), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void Status_section_shows_the_service_state()
    {
        var section = Render<StatusSection>(p => p.Add(s => s.ReloadCommandConfigured, true));

        section.WaitForAssertion(() => Assert.Equal("active", section.Find("#dnsmasq-service-state").TextContent), TimeSpan.FromSeconds(10));
        Assert.Contains(section.FindAll("button"), b => b.TextContent.Contains("Reload"));
    }

    [Fact]
    public void Status_section_checks_the_state_again_as_soon_as_a_reload_ends()
    {
        var state = Write("state", "inactive");
        // The status command reads a file, so the test sets the service state by writing that
        // file.
        Services.Configure<ApplicationOptions>(o => o.StatusCommand = $"cat '{state}'");
        // A 600-second refresh interval means the second check can only come from the reload
        // ending, not from the timer.
        var section = Render<StatusSection>(p => p.Add(s => s.RefreshIntervalSeconds, 600).Add(s => s.IsReloading, true));
        section.WaitForAssertion(() => Assert.Equal("inactive", section.Find("#dnsmasq-service-state").TextContent));

        File.WriteAllText(state, "active");
        // Rendering again with IsReloading false is what should trigger the fresh state check.
        section.Render(p => p.Add(s => s.IsReloading, false));

        section.WaitForAssertion(() => Assert.Equal("active", section.Find("#dnsmasq-service-state").TextContent), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task Logs_sections_send_the_last_lines_of_the_log_file_and_of_the_app()
    {
        var status = await Services.GetRequiredService<IStatusClient>().GetStatusAsync();
        Services.GetRequiredService<IAppLogsBuffer>().Enqueue("app line");
        var module = JSInterop.SetupModule("./js/logs-view.js");

        Render<LogsSection>(p => p.Add(s => s.Status, status).Add(s => s.LogsMaxLines, 10).Add(s => s.LogsAutoScroll, true));
        Render<AppLogsSection>(p => p.Add(s => s.LogsMaxLines, 10));

        // Both sections must have called the logs-view module before the texts are read.
        await WaitForAsync(() => module.Invocations.Count >= 2);
        // The second argument of each call is the text that was sent.
        var texts = module.Invocations.Select(i => (string)i.Arguments[1]!).ToList();
        // The file section sends the last 10 of the 30 lines, joined by newlines.
        Assert.Contains(string.Join('\n', Enumerable.Range(21, 10).Select(i => $"log line {i}")), texts);
        Assert.Contains(texts, t => t.EndsWith("app line"));
    }

    private static async Task WaitForAsync(Func<bool> condition)
    {
        // Polls up to 100 times at 50 ms, about five seconds. It then asserts once more so a
        // timeout fails the test.
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }
}
