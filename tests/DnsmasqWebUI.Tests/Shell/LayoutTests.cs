/*
 * Renders the app shell's pieces with bunit and checks what each shows and does: the layout's
 * menu, brand and version; toasts of each kind and their close buttons; a toast's self-dismiss
 * timer; the grouped select dropdown; the status badge; and the section help button. Components
 * and the test reach one notification service through DI, so what a component shows can be checked
 * against the service's snapshot and the reverse.
 */
using DnsmasqWebUI.Components.Layout;
using DnsmasqWebUI.Components.Shared;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using DnsmasqWebUI.Models.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace DnsmasqWebUI.Tests.Shell;

public class LayoutTests : AppTestContext
{
    [Fact]
    public void Layout_shows_menu_brand_and_version()
    {
        var layout = Render<MainLayout>();

        var links = layout.FindAll("nav a.nav-link").Select(a => a.GetAttribute("href")).ToList();
        // The empty href is the home link; the others are relative page paths.
        Assert.Equal(new[] { "", "hosts", "dhcp", "dns-records", "filters" }, links);
        Assert.Contains("Test UI", layout.Find(".navbar-brand").TextContent);
        Assert.Equal("logo.webp", layout.Find(".brand-logo").GetAttribute("src"));
        Assert.Equal("v0.1.0", layout.Find(".nav-footer a[title='View release on GitHub']").TextContent);
    }

    [Fact]
    public async Task Toasts_of_every_kind_show_and_close_on_the_cross()
    {
        var host = Render<NotificationHost>();
        var notifications = Services.GetRequiredService<INotificationService>();

        // Running the calls on the renderer's dispatcher lets the host re-render as each
        // notification arrives.
        await host.InvokeAsync(() =>
        {
            notifications.ShowSuccess("saved");
            notifications.ShowError("broken");
            notifications.ShowWarning("careful");
            notifications.ShowInfo("note");
        });

        // Each toast's kind is read from the last class in its class list.
        var kinds = host.FindAll(".notification-toast").Select(t => t.ClassList.Last()).ToList();
        Assert.Equal(new[] { "notification-toast-success", "notification-toast-error", "notification-toast-warning", "notification-toast-info" }, kinds);
        // Index 1 is the error toast; closing it removes only that one, so three stay in the
        // snapshot.
        host.FindAll(".notification-toast-dismiss")[1].Click();
        Assert.DoesNotContain("broken", host.Markup);
        Assert.Equal(3, notifications.GetSnapshot().Count);
    }

    [Fact]
    public async Task Toast_asks_to_close_on_its_own_after_its_delay()
    {
        // The callback completes this task, so the test can await the timer; TrySetResult does not
        // throw if the callback fires again.
        var dismissed = new TaskCompletionSource<int>();
        Render<NotificationToast>(p => p
            .Add(t => t.Id, 7)
            .Add(t => t.Message, "bye")
            .Add(t => t.AutoDismissMs, 20)
            .Add(t => t.OnDismissRequested, id => dismissed.TrySetResult(id)));

        // The five-second bound makes the test fail rather than hang if the toast never asks to
        // close.
        Assert.Equal(7, await dismissed.Task.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public void Grouped_select_lists_sections_and_selects_an_option()
    {
        string? chosen = null;
        var dropdown = Render<GroupedSelectDropdown<string>>(p => p
            .Add(d => d.Builder, new FileBuilder())
            .Add(d => d.Value, "")
            .Add(d => d.ValueChanged, v => chosen = v));

        dropdown.Find(".grouped-select__trigger").Click();
        // The headers read Editable then Read-only, the reverse of the order the builder gives the
        // sections.
        Assert.Equal(new[] { "Editable", "Read-only" }, dropdown.FindAll(".grouped-select__group-header").Select(h => h.TextContent));
        // In display order the options are "All files", webui.conf, then dnsmasq.conf, so index 2
        // picks /etc/dnsmasq.conf.
        dropdown.FindAll(".grouped-select__option")[2].Click();

        Assert.Equal("/etc/dnsmasq.conf", chosen);
        // Choosing an option is expected to close the panel.
        Assert.Empty(dropdown.FindAll(".grouped-select__panel"));

        dropdown.Find(".grouped-select__trigger").Click();
        // Escape on the dropdown root closes a panel that was just opened.
        dropdown.Find(".grouped-select").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.Empty(dropdown.FindAll(".grouped-select__panel"));
    }

    [Fact]
    public void Status_badge_colours_its_kind_and_clicks_only_when_clickable()
    {
        var clicks = 0;
        var badge = Render<StatusBadge>(p => p
            .Add(b => b.Kind, StatusBadgeKind.Pending)
            .Add(b => b.Text, "pending")
            .Add(b => b.Clickable, true)
            .Add(b => b.OnClick, () => clicks++));
        badge.Find("button").Click();
        // Pending maps to the warning colours with dark text.
        Assert.Equal("badge status-badge bg-warning text-dark", badge.Find("button").ClassName);
        Assert.Equal(1, clicks);

        // Without Clickable the badge renders as a span with no button.
        var plain = Render<StatusBadge>(p => p.Add(b => b.Kind, StatusBadgeKind.ReadOnly).Add(b => b.Text, "read-only"));
        Assert.Empty(plain.FindAll("button"));
        Assert.Contains("bg-secondary", plain.Find("span").ClassName);
    }

    [Fact]
    public void Section_help_button_shows_its_text_as_an_info_toast()
    {
        var button = Render<SectionHelpButton>(p => p.Add(b => b.HelpText, "What this section does."));
        button.Find("button").Click();
        // The Id is 1 because this is the first notification in a fresh test context.
        Assert.Equal(new NotificationItem(1, NotificationKind.Info, "What this section does."),
            Services.GetRequiredService<INotificationService>().GetSnapshot().Single());
    }

    /// <summary>
    /// A fixed model: one "All files" option whose count of 3 equals its sections' counts of 2 and
    /// 1.
    /// </summary>
    private sealed class FileBuilder : IGroupedSelectBuilder<string>
    {
        public GroupedSelectModel<string> Build() => new(
            new GroupedSelectOption<string>("", "All files", Count: 3),
            [
                new GroupedSelectSection<string>(2, "readonly", "Read-only", [new("/etc/dnsmasq.conf", "dnsmasq.conf", Count: 2)]),
                new GroupedSelectSection<string>(1, "editable", "Editable", [new("/etc/dnsmasq.d/webui.conf", "webui.conf", Count: 1)])
            ]);

        public string GetSummaryText(string selectedValue) => selectedValue == "" ? "All files" : selectedValue;
        public string TriggerTitle => "Config file";
        public string TriggerAriaLabel => "Config file filter";
        public string MenuAriaLabel => "Config files";
    }
}
