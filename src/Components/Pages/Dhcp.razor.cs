/*
 * Backs the DHCP page. Status is fetched once on initialization, and its effective config supplies
 * the lease file path. That file is read at once and then re-read on a timer after the first
 * render. The polling interval comes from the client settings, which are loaded before the loop
 * starts. The token source cancels both the status fetch and the loop on disposal.
 */
using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.UI.Settings.Abstractions;
using DnsmasqWebUI.Models.Client;
using DnsmasqWebUI.Models.Config;
using DnsmasqWebUI.Models.Dhcp;
using DnsmasqWebUI.Models.Dnsmasq;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Options;

namespace DnsmasqWebUI.Components.Pages;

/// <summary>
/// The DHCP options of the effective configuration, and the leases of dnsmasq's lease file
/// (dhcp-leasefile), read again every leases polling interval.
/// </summary>
[Route("/dhcp")]
public partial class Dhcp : ComponentBase, IDisposable
{
    [Inject] private IOptions<ApplicationOptions> AppOptions { get; set; } = null!;
    [Inject] private IStatusClient StatusClient { get; set; } = null!;
    [Inject] private ISettingsModalService SettingsModalService { get; set; } = null!;
    [Inject] private IClientSettingsService ClientSettingsService { get; set; } = null!;

    private readonly CancellationTokenSource _cts = new();
    private DnsmasqServiceStatus? _status;
    private LeasesResult? _leases;

    private string AppTitle => AppOptions.Value.EffectiveTitle;

    protected override async Task OnInitializedAsync()
    {
        await RefreshStatusAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
            return;
        await ClientSettingsService.LoadSettingsAsync();
        // The lease loop is not awaited. It waits before each read, because the first read already
        // happened during initialization.
        _ = PollLeasesAsync(_cts.Token);
    }

    private async Task RefreshStatusAsync()
    {
        try
        {
            _status = await StatusClient.GetStatusAsync(_cts.Token);
            _leases = ReadLeases(_status?.EffectiveConfig?.DhcpLeaseFilePath);
        }
        catch (OperationCanceledException)
        {
        }
    }

    private async Task PollLeasesAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                // The interval is read on every pass, so a change from the settings modal applies
                // from the next wait; values under one second are raised to one.
                await Task.Delay(TimeSpan.FromSeconds(Math.Max(1, ClientSettingsFields.LeasesPollingInterval.Value)), ct);
                // The path comes from the status fetched at start and is not refreshed here, so a
                // changed dhcp-leasefile only shows after the page loads again.
                _leases = ReadLeases(_status?.EffectiveConfig?.DhcpLeaseFilePath);
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>The leases of the file, or why there are none to show.</summary>
    private static LeasesResult ReadLeases(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return new LeasesResult(false, [], "No lease file is set (dhcp-leasefile).");
        if (!File.Exists(path))
            return new LeasesResult(false, [], $"There is no lease file at {path} yet.");
        try
        {
            // Any line for which LeaseEntry.Parse gives null is dropped by OfType, so a malformed
            // line lowers the count instead of failing the read.
            var entries = File.ReadAllLines(path).Select(LeaseEntry.Parse).OfType<LeaseEntry>().ToList();
            return new LeasesResult(true, entries, $"{entries.Count} lease(s) in {path}.");
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Only I/O and access errors become a message; any other exception thrown here still
            // propagates.
            return new LeasesResult(false, [], $"Could not read {path}: {e.Message}");
        }
    }

    private void OpenLeasesSettings() =>
        SettingsModalService.Open(SettingsModalContext.LeasesPolling, "Leases polling");

    public void Dispose()
    {
        _cts.Cancel();
        _cts.Dispose();
    }
}
