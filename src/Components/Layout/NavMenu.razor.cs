/*
 * Navigation menu code that shows the app title, the assembly version with a link to its release
 * page, and an update-check button. It listens to the update service's ResultChanged from
 * OnInitialized until Dispose and re-renders on each result. A manual check awaits the service and
 * reports the outcome as a notification. The settings entry asks the shared modal service to open
 * the modal.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Updates.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.UI.Settings.Abstractions;
using DnsmasqWebUI.Models.Client;
using DnsmasqWebUI.Models.Config;


namespace DnsmasqWebUI.Components.Layout;

public partial class NavMenu : ComponentBase, IDisposable
{
    [Inject] private INotificationService NotificationService { get; set; } = null!;
    [Inject] private IUpdateCheckService UpdateCheckService { get; set; } = null!;
    [Inject] private ISettingsModalService SettingsModalService { get; set; } = null!;
    [Inject] private IOptions<ApplicationOptions> AppOptions { get; set; } = null!;

    /// <summary>Informational version (e.g. "0.0.2" or "0.0.2+abc1234" when dev with local changes).</summary>
    private static readonly string Version =
        typeof(NavMenu).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "?";

    private const string ReleasesBaseUrl = "https://github.com/pelvania/dnsmasq-webui/releases";

    /// <summary>
    /// Drops build metadata after '+', so "1.4.0+f00" becomes "1.4.0". An empty value or "?" is
    /// returned unchanged.
    /// </summary>
    private static string BaseVersion(string v)
    {
        if (string.IsNullOrEmpty(v) || v == "?") return v;
        var plus = v.IndexOf('+');
        return plus >= 0 ? v[..plus] : v;
    }

    /// <summary>
    /// If the version is unknown, the link goes to the release list. Otherwise it goes to the tag
    /// page, so 1.4.0+f00 links to tag v1.4.0.
    /// </summary>
    private string ReleaseUrl => Version == "?"
        ? ReleasesBaseUrl
        : ReleasesBaseUrl + "/tag/v" + BaseVersion(Version);

    private string? AppTitle => AppOptions?.Value?.EffectiveTitle;

    protected override void OnInitialized()
    {
        UpdateCheckService.ResultChanged += OnUpdateCheckResultChanged;
    }

    public void Dispose()
    {
        UpdateCheckService.ResultChanged -= OnUpdateCheckResultChanged;
    }

    private void OnUpdateCheckResultChanged(object? sender, EventArgs e)
    {
        // The re-render is dispatched through InvokeAsync because the event can arrive outside the
        // renderer's context. It is not awaited.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>Tooltip for the check-for-updates button (not shown when an update is available).</summary>
    private string GetCheckButtonTooltip()
    {
        if (UpdateCheckService.CheckInProgress)
            return "Checking…";
        if (UpdateCheckService.LastCheckTime is { } lastCheck)
        {
            var local = lastCheck.ToLocalTime();
            // A check made today shows only the time. Older checks show date and time, both in the
            // current culture's short formats.
            var format = local.Date == DateTime.Now.Date ? "t" : "g";
            return "No new update available. Checked at " + local.ToString(format) + ". Check again.";
        }
        return "Check for updates";
    }

    private async Task ForceCheckAsync()
    {
        await UpdateCheckService.CheckNowAsync();
        // Failure is tested first, so a failed check never reports an update or up-to-date.
        if (UpdateCheckService.LastCheckFailed)
            NotificationService.ShowError("Update check failed: " + (UpdateCheckService.LastCheckErrorMessage ?? "Unknown error."));
        else if (UpdateCheckService.NewerVersionAvailable)
            NotificationService.ShowSuccess("New version " + UpdateCheckService.NewerVersionTag + " is available.");
        else
            NotificationService.ShowInfo("You're up to date.");
    }

    private void OpenAllSettings()
    {
        SettingsModalService.Open(SettingsModalContext.All, "Settings");
    }

}
