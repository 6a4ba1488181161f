/*
 * Renders the dnsmasq management page and drives its data. After the first render it loads client
 * settings, then the service status and, only if status came back, the config set. Until that
 * finishes the page shows a loading line, and a load error replaces the whole page. The status
 * feeds every child section, and both the reload button and the status section route through
 * ReloadDnsmasq, which re-fetches the status afterwards. One cancellation source, shared by every
 * server call, is cancelled on disposal, and a settings-changed subscription re-renders the page
 * so new polling options reach the children.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Reload.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.UI.Settings.Abstractions;
using DnsmasqWebUI.Models.Client;
using DnsmasqWebUI.Models.Config;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Components.Pages;

/// <summary>
/// Main UI. Top-to-bottom: dnsmasq version, config file list, effective config,
/// reload button, service status, recent logs, app logs.
/// </summary>
[Route("/")]
[Dnsmasq.InteractiveServerRenderMode]
public class Dnsmasq : ComponentBase, IDisposable
{
    /// <summary>
    /// Attribute name added to each element built here. It matches the one embedded in the literal
    /// markup strings, so both kinds of element carry the same marker.
    /// </summary>
    private const string CssScope = "b-ixhl6l8ypu";

    [Inject] private IOptions<ApplicationOptions> AppOptions { get; set; } = default!;
    [Inject] private INotificationService NotificationService { get; set; } = default!;
    [Inject] private ISettingsModalService SettingsModalService { get; set; } = default!;
    [Inject] private IClientSettingsService ClientSettingsService { get; set; } = default!;

    [Inject] private IReloadClient ReloadClient { get; set; } = default!;
    [Inject] private IConfigSetClient ConfigSetClient { get; set; } = default!;
    [Inject] private IStatusClient StatusClient { get; set; } = default!;

    /// <summary>
    /// Gates most of the page: if it is still null after loading, nothing renders below the title.
    /// </summary>
    private DnsmasqServiceStatus? _status;
    /// <summary>
    /// Stays null if its fetch fails or status never arrived; ConfigFileList receives it either
    /// way.
    /// </summary>
    private DnsmasqConfigSet? _configSet;

    private string AppTitle => AppOptions.Value.EffectiveTitle;

    /// <summary>
    /// Starts true so the first render, before any data, shows the loading line.
    /// </summary>
    private bool _loading = true;
    private string? _error;
    /// <summary>
    /// Guards against overlapping reloads and drives the button's disabled state and spinner.
    /// </summary>
    private bool _reloading;

    /// <summary>
    /// Shared by every server call and cancelled and disposed in Dispose, after which reading Token
    /// throws ObjectDisposedException.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// Each builder call carries a fixed sequence number that must stay unique and stable per call
    /// site, because the renderer diffs by them. The checks run in order: loading line, else error
    /// alert, else nothing when status is null, else the full section.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(2, "Dnsmasq | ");
            titleBuilder.AddContent(3, AppTitle);
        }));
        builder.CloseComponent();

        if (_loading)
        {
            builder.AddMarkupContent(4, "<p class=\"text-muted\" b-ixhl6l8ypu><em b-ixhl6l8ypu>Loading…</em></p>");
            return;
        }

        if (_error != null)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "alert alert-danger");
            builder.AddAttribute(7, CssScope);
            builder.AddContent(8, _error);
            builder.CloseElement();
            return;
        }

        if (_status is null)
            return;

        builder.OpenElement(9, "section");
        builder.AddAttribute(10, "class", "page-section");
        builder.AddAttribute(11, CssScope);

        // The version paragraph appears if either the version or the version error has text. Each
        // part is then added only when its own text is present, so both can show side by side.
        if (!string.IsNullOrWhiteSpace(_status.DnsmasqVersion) || !string.IsNullOrWhiteSpace(_status.DnsmasqVersionError))
        {
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "text-muted small mb-1 text-end");
            builder.AddAttribute(14, CssScope);

            if (!string.IsNullOrWhiteSpace(_status.DnsmasqVersion))
            {
                // Tooltip text combining the minimum version the status reports with its supported
                // flag.
                var versionTitle = "Minimum required by this UI: " + _status.MinimumSupportedDnsmasqVersion + ". "
                    + (_status.DnsmasqVersionSupported ? "Supported." : "Unsupported.");
                builder.OpenElement(15, "a");
                builder.AddAttribute(16, "href", "https://thekelleys.org.uk/dnsmasq/CHANGELOG");
                builder.AddAttribute(17, "target", "_blank");
                builder.AddAttribute(18, "rel", "noopener noreferrer");
                builder.AddAttribute(19, "class", "text-muted text-decoration-none");
                builder.AddAttribute(20, "title", versionTitle);
                builder.AddAttribute(21, CssScope);
                builder.AddMarkupContent(22, "\n                        dnsmasq ");
                builder.OpenElement(23, "code");
                builder.AddAttribute(24, CssScope);
                builder.AddContent(25, _status.DnsmasqVersion);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(_status.DnsmasqVersionError))
            {
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "text-warning ms-1");
                builder.AddAttribute(28, "title", _status.DnsmasqVersionError);
                builder.AddAttribute(29, CssScope);
                builder.AddContent(30, _status.DnsmasqVersionError);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.AddMarkupContent(31, "<h2 class=\"page-section-title\" b-ixhl6l8ypu>Service configuration</h2>\n        ");

        builder.OpenComponent<DnsmasqWebUI.Components.Dnsmasq.ConfigFileList>(32);
        builder.AddComponentParameter(33, "Status", _status);
        builder.AddComponentParameter(34, "ConfigSet", _configSet);
        builder.CloseComponent();

        builder.AddMarkupContent(35, "\n        ");

        builder.OpenComponent<DnsmasqWebUI.Components.EffectiveConfig.EffectiveConfigSection>(36);
        builder.AddComponentParameter(37, "Status", _status);
        builder.AddComponentParameter(38, "Context", EffectiveConfigContext.All);
        builder.AddComponentParameter(39, "ShowSearchBox", true);
        // After the effective-config section saves, only the status is re-fetched; the config set
        // keeps the value from the initial load.
        builder.AddComponentParameter(40, "OnSaveCompleted", EventCallback.Factory.Create(this, RefreshStatusAsync));
        builder.CloseComponent();

        // The button exists only when a reload command is configured; ReloadDnsmasq checks the
        // same flag again because the status section can also request a reload.
        if (_status.ReloadCommandConfigured)
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "d-flex align-items-center gap-2 flex-wrap mt-3");
            builder.AddAttribute(43, CssScope);
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "class", "btn btn-primary btn-sm");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadDnsmasq));
            builder.AddAttribute(47, "disabled", _reloading);
            builder.AddAttribute(48, CssScope);
            if (_reloading)
                builder.AddMarkupContent(49, "<span class=\"spinner-border spinner-border-sm me-1\" role=\"status\" aria-hidden=\"true\" b-ixhl6l8ypu></span>");
            else
                builder.AddMarkupContent(50, "<i class=\"bi bi-arrow-repeat me-1\" aria-hidden=\"true\" b-ixhl6l8ypu></i>");
            builder.AddContent(51, _reloading ? "Reloading…" : "Reload config");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenComponent<DnsmasqWebUI.Components.Dnsmasq.Status.StatusSection>(52);
        // Polling and log options are read from ClientSettingsFields on every render, so the
        // re-render triggered by OnSettingsChanged passes the new values down.
        builder.AddComponentParameter(53, "RefreshIntervalSeconds", ClientSettingsFields.ServiceStatusPollingInterval.Value);
        builder.AddComponentParameter(54, "IsReloading", _reloading);
        builder.AddComponentParameter(55, "OnReloadRequested", EventCallback.Factory.Create(this, ReloadDnsmasq));
        builder.AddComponentParameter(56, "ReloadCommandConfigured", _status.ReloadCommandConfigured);
        builder.AddComponentParameter(57, "OnOpenSettings", EventCallback.Factory.Create(this, OpenServiceStatusSettings));
        builder.CloseComponent();

        builder.AddMarkupContent(58, "\n        ");

        builder.OpenComponent<DnsmasqWebUI.Components.Dnsmasq.Logs.LogsSection>(59);
        builder.AddComponentParameter(60, "Status", _status);
        builder.AddComponentParameter(61, "RefreshIntervalSeconds", ClientSettingsFields.RecentLogsPollingInterval.Value);
        builder.AddComponentParameter(62, "LogsMaxLines", ClientSettingsFields.RecentLogsMaxLines.Value);
        builder.AddComponentParameter(63, "LogsAutoScroll", ClientSettingsFields.RecentLogsAutoScroll.Value);
        builder.AddComponentParameter(64, "OnOpenSettings", EventCallback.Factory.Create(this, OpenRecentLogsSettings));
        builder.CloseComponent();

        builder.AddMarkupContent(65, "\n        ");

        builder.OpenComponent<DnsmasqWebUI.Components.Dnsmasq.AppLogs.AppLogsSection>(66);
        builder.AddComponentParameter(67, "RefreshIntervalSeconds", ClientSettingsFields.AppLogsPollingInterval.Value);
        builder.AddComponentParameter(68, "LogsMaxLines", ClientSettingsFields.AppLogsMaxLines.Value);
        builder.AddComponentParameter(69, "LogsAutoScroll", ClientSettingsFields.AppLogsAutoScroll.Value);
        builder.AddComponentParameter(70, "OnOpenSettings", EventCallback.Factory.Create(this, OpenAppLogsSettings));
        builder.CloseComponent();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Subscribed here and removed in Dispose; without the removal the service would keep
        // calling into this component after it is gone.
        SettingsModalService.SettingsChanged += OnSettingsChanged;
    }

    /// <summary>
    /// Data loads only on the first render, so the initial render can show the loading line
    /// straight away.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
            return;

        _loading = true;
        try
        {
            // Throws OperationCanceledException at once if disposal has already cancelled the
            // token, ending the load before any server call.
            await Task.Delay(1, _cts.Token);
            var token = _cts.Token;

            // Settings load first so the ClientSettingsFields values are ready when the sections
            // render.
            await ClientSettingsService.LoadSettingsAsync();

            _status = await StatusClient.GetStatusAsync(token);
            if (_status is not null)
            {
                try
                {
                    // Any failure here is swallowed and leaves _configSet null, while the rest of
                    // the page still renders.
                    _configSet = await ConfigSetClient.GetConfigSetAsync(token);
                }
                catch
                {
                    // Non-fatal — status and logs without the effective config.
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Dispose() cancelled — circuit ended cleanly; nothing to surface.
        }
        catch (Exception ex)
        {
            // Any other failure, from settings or status, becomes the error alert that replaces
            // the page.
            _error = ex.Message;
        }
        finally
        {
            _loading = false;
            // OnAfterRenderAsync does not re-render by itself, so this call is what swaps the
            // loading line for the content or the error.
            StateHasChanged();
        }
    }

    private void OpenServiceStatusSettings() =>
        SettingsModalService.Open(SettingsModalContext.ServicePolling, "Service status polling");

    private void OpenRecentLogsSettings() =>
        SettingsModalService.Open(SettingsModalContext.LogsPolling, "Recent logs polling");

    private void OpenAppLogsSettings() =>
        SettingsModalService.Open(SettingsModalContext.AppLogsPolling, "App logs polling");

    /// <summary>
    /// The settings service may raise this off the renderer's context, so the re-render is
    /// marshalled through InvokeAsync.
    /// </summary>
    private async void OnSettingsChanged()
    {
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Re-fetches the status only. Cancellation and a disposed token source are ignored, and any
    /// other exception reaches the caller.
    /// </summary>
    private async Task RefreshStatusAsync()
    {
        try
        {
            _status = await StatusClient.GetStatusAsync(_cts.Token);
            await InvokeAsync(StateHasChanged);
        }
        catch (OperationCanceledException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// Returns without acting when status is missing, no reload command is configured, or a reload
    /// is already running. Because it runs through EventCallbacks bound to this component, the page
    /// re-renders at the first await, showing the spinner, and again on completion, after
    /// _reloading is reset.
    /// </summary>
    private async Task ReloadDnsmasq()
    {
        if (_status is null || !_status.ReloadCommandConfigured || _reloading)
            return;

        _reloading = true;
        try
        {
            var token = _cts.Token;

            var result = await ReloadClient.ReloadAsync(token);
            if (result.Success)
                NotificationService.ShowSuccess("Reloaded.");
            else
            {
                // Example: exit code 1 with stderr "x" gives "Reload failed (exit 1). x"; exit
                // code 0 with empty stderr gives just "Reload failed.".
                var msg = $"Reload failed" + (result.ExitCode != 0 ? $" (exit {result.ExitCode})" : "") + ".";
                if (!string.IsNullOrEmpty(result.StdErr))
                    msg += " " + result.StdErr;
                NotificationService.ShowError(msg);
            }

            // Status changes on a reload.
            try
            {
                // Re-fetched after both success and failure, with errors ignored, so a failed
                // refresh cannot replace the notification already shown.
                _status = await StatusClient.GetStatusAsync(token);
            }
            catch
            {
                // Non-fatal
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Reports errors from the reload call itself; cancellation stays silent.
            NotificationService.ShowError("Reload failed: " + ex.Message);
        }
        finally
        {
            // Reset in finally so the button re-enables whatever the outcome.
            _reloading = false;
        }
    }

    /// <summary>
    /// Unsubscribes first, then cancels pending calls before disposing the source, so in-flight
    /// awaits end through their cancellation handlers.
    /// </summary>
    public void Dispose()
    {
        SettingsModalService.SettingsChanged -= OnSettingsChanged;
        _cts.Cancel();
        _cts.Dispose();
    }

    /// <summary>
    /// Applied to the page class to select interactive server rendering, which the event handlers
    /// and polling sections depend on.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
