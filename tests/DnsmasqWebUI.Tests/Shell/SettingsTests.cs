/*
 * Tests the settings modal opened from the layout's gear and through the modal service, its
 * per-field validation, saving through localStorage by JS interop, and loading stored values. The
 * setting values live in static ClientSettingsFields shared by all tests, so each instance saves
 * the defaults when it is built and restores them on Dispose. bunit's JSInterop records setItem
 * calls and supplies whatever getItem returns.
 */
using DnsmasqWebUI.Components.Layout;
using DnsmasqWebUI.Infrastructure.Services.UI.Settings.Abstractions;
using DnsmasqWebUI.Models.Client;
using Microsoft.Extensions.DependencyInjection;

namespace DnsmasqWebUI.Tests.Shell;

/// <summary>
/// ClientSettingsFields is static, so these tests run in one class and put the defaults back.
/// </summary>
public class SettingsTests : AppTestContext, IDisposable
{
    /// <summary>
    /// Read when the instance is built, before the test changes any field.
    /// </summary>
    private readonly ClientSettings _defaults = ClientSettingsFields.ToSettings();

    void IDisposable.Dispose() => ClientSettingsFields.Apply(_defaults);

    [Fact]
    public void Gear_opens_every_field_and_save_keeps_valid_values_and_stores_them()
    {
        var layout = Render<MainLayout>();
        layout.Find(".nav-settings-btn").Click();
        // The gear opens the full form of eight fields.
        Assert.Equal(8, layout.FindAll(".modal-body .mb-3").Count);

        // Field ids follow position: field 0 is the status polling interval and field 3 the logs
        // auto-scroll switch, as the asserts below show.
        var intervalInput = layout.Find("#settings-field-0");
        intervalInput.Change("12");
        layout.Find("#settings-field-3").Change(false);
        layout.Find(".modal-footer .btn-primary").Click();

        Assert.Equal(12, ClientSettingsFields.ServiceStatusPollingInterval.Value);
        Assert.False(ClientSettingsFields.RecentLogsAutoScroll.Value);
        Assert.Empty(layout.FindAll(".modal"));
        // The second argument of setItem is the settings serialized as JSON text.
        var stored = JSInterop.Invocations["localStorage.setItem"].Single().Arguments[1] as string;
        Assert.Contains("\"ServiceStatusPollingInterval\":12", stored);
    }

    [Fact]
    public void An_invalid_value_shows_the_field_message_and_is_not_kept()
    {
        var layout = Render<MainLayout>();
        var changed = 0;
        var modalService = Services.GetRequiredService<ISettingsModalService>();
        modalService.SettingsChanged += () => changed++;
        // The LogsPolling context limits the modal to three fields under the given title.
        layout.InvokeAsync(() => modalService.Open(SettingsModalContext.LogsPolling, "Recent logs polling"));
        Assert.Equal("Recent logs polling", layout.Find(".modal-title").TextContent);
        Assert.Equal(3, layout.FindAll(".modal-body .mb-3").Count);

        // 0 falls below the allowed 1 to 3600 range and "lots" is not a whole number, so neither
        // is kept.
        layout.Find("#settings-field-0").Change("0");
        layout.Find("#settings-field-1").Change("lots");
        layout.Find(".modal-footer .btn-primary").Click();

        Assert.Equal(new[] { "Enter an interval from 1 to 3600 seconds.", "Recent logs max lines must be a whole number." },
            layout.FindAll(".invalid-feedback").Select(e => e.TextContent));
        // A failed save leaves the defaults of 5 and 200 in place.
        Assert.Equal(5, ClientSettingsFields.RecentLogsPollingInterval.Value);
        Assert.Equal(200, ClientSettingsFields.RecentLogsMaxLines.Value);

        layout.Find(".modal-footer .btn-secondary").Click();
        Assert.Empty(layout.FindAll(".modal"));
        // Across the failed save and the cancel, the change event is expected to fire exactly
        // once.
        Assert.Equal(1, changed);
    }

    [Fact]
    public async Task Loading_copies_stored_values_in_and_skips_invalid_or_unreadable_ones()
    {
        // The stored JSON holds one valid value and one negative interval.
        JSInterop.Setup<string?>("localStorage.getItem", _ => true)
            .SetResult("{\"AppLogsMaxLines\":50,\"AppLogsPollingInterval\":-3}");
        var service = Services.GetRequiredService<IClientSettingsService>();

        await service.LoadSettingsAsync();
        Assert.Equal(50, ClientSettingsFields.AppLogsMaxLines.Value);
        // The negative interval is skipped, so the default of 5 remains.
        Assert.Equal(5, ClientSettingsFields.AppLogsPollingInterval.Value);

        // Text that is not JSON loads nothing new, and the returned settings keep the 50 loaded
        // before.
        JSInterop.Setup<string?>("localStorage.getItem", _ => true).SetResult("not json");
        var loaded = await service.LoadSettingsAsync();
        Assert.Equal(50, loaded.AppLogsMaxLines);
    }
}
