/*
 * Clicks the NavMenu footer's update check and checks the notification and link that result. The
 * constructor gives the default named HTTP client a ReleaseHandler that answers from this
 * instance's _releaseJson, so no real request leaves the process. Each case sets _releaseJson
 * before rendering: a newer tag, the current tag, or none to give a 404.
 */
using System.Net;
using DnsmasqWebUI.Components.Layout;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using DnsmasqWebUI.Models.Config;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace DnsmasqWebUI.Tests.Shell;

public class UpdateCheckTests : AppTestContext
{
    private string? _releaseJson;

    public UpdateCheckTests()
    {
        // Options.DefaultName is the name IHttpClientFactory.CreateClient() uses when none is
        // given, so clients made that way get the fake handler.
        Services.AddHttpClient(Options.DefaultName).ConfigurePrimaryHttpMessageHandler(() => new ReleaseHandler(this));
    }

    /// <summary>
    /// The URL is never contacted; the handler answers every request whatever its address.
    /// </summary>
    protected override void Configure(ApplicationOptions options) => options.UpdateCheckUrl = "http://127.0.0.1:1/latest";

    [Theory]
    [InlineData("v0.2.0", NotificationKind.Success, "New version v0.2.0 is available.")]
    [InlineData("v0.1.0", NotificationKind.Info, "You're up to date.")]
    [InlineData(null, NotificationKind.Error, "Update check failed: Response status code does not indicate success: 404 (Not Found).")]
    public void Footer_button_checks_for_a_release_and_tells_the_result(string? tag, NotificationKind kind, string message)
    {
        // A null tag leaves _releaseJson null, which the handler turns into a 404; v0.1.0 matches
        // the version the layout test shows, so it counts as up to date.
        _releaseJson = tag is null ? null : $"{{\"tag_name\":\"{tag}\",\"html_url\":\"http://127.0.0.1:1/tag/{tag}\"}}";
        var menu = Render<NavMenu>();

        menu.Find(".nav-footer-check-btn").Click();

        menu.WaitForAssertion(() => Assert.Equal(new NotificationItem(1, kind, message),
            Services.GetRequiredService<INotificationService>().GetSnapshot().Single()));
        if (kind == NotificationKind.Success)
            Assert.Equal("http://127.0.0.1:1/tag/v0.2.0", menu.Find(".nav-footer-new-release").GetAttribute("href"));
        else if (kind == NotificationKind.Info)
            Assert.StartsWith("No new update available. Checked at", menu.Find(".nav-footer-check-btn").GetAttribute("title"));
    }

    /// <summary>
    /// Reads the test's field when each request is sent, so the value set in the test body is the
    /// one returned.
    /// </summary>
    private sealed class ReleaseHandler(UpdateCheckTests test) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            Task.FromResult(test._releaseJson is null
                ? new HttpResponseMessage(HttpStatusCode.NotFound)
                : new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(test._releaseJson, System.Text.Encoding.UTF8, "application/json") });
    }
}
