/*
 * Shows the dnsmasq service state as a badge. It polls the status client from the first render
 * until disposal and rechecks at once when a reload finishes. Both paths go through CheckAsync,
 * which stores the state and check time and requests a rerender. The shared token source stops the
 * loop and any pending check on disposal.
 */
using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Components.Dnsmasq.Status;

/// <summary>
/// The dnsmasq service state from the status command, checked every
/// <see cref="RefreshIntervalSeconds"/>, with a reload button when a reload command is set.
/// </summary>
public partial class StatusSection : ComponentBase, IDisposable
{
    private readonly CancellationTokenSource _cts = new();
    private string? _state;
    private DateTime? _checkedAt;
    private bool _wasReloading;

    [Inject] private IStatusClient StatusClient { get; set; } = default!;

    [Parameter] public int RefreshIntervalSeconds { get; set; } = 5;
    [Parameter] public bool IsReloading { get; set; }
    [Parameter] public EventCallback OnReloadRequested { get; set; }
    [Parameter] public bool ReloadCommandConfigured { get; set; }
    [Parameter] public EventCallback OnOpenSettings { get; set; }

    /// <summary>
    /// Only the exact strings active, inactive and failed get a colour; unknown and any other
    /// status text fall to the grey badge.
    /// </summary>
    private string StateClass => _state switch
    {
        "active" => "bg-success",
        "inactive" or "failed" => "bg-danger",
        _ => "bg-secondary"
    };

    protected override void OnAfterRender(bool firstRender)
    {
        // The loop is started without awaiting it, so the endless polling never holds up
        // rendering.
        if (firstRender)
            _ = PollAsync(_cts.Token);
    }

    private async Task PollAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                await CheckAsync(ct);
                // Math.Max keeps the delay at one second or more, so a zero or negative interval
                // cannot spin.
                await Task.Delay(TimeSpan.FromSeconds(Math.Max(1, RefreshIntervalSeconds)), ct);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>A reload changes the service state, so it is checked again as soon as one ends.</summary>
    protected override async Task OnParametersSetAsync()
    {
        // Only a change of IsReloading from true to false counts as an ended reload; the flag is
        // stored before the check so later parameter sets do not trigger it again.
        var reloadEnded = _wasReloading && !IsReloading;
        _wasReloading = IsReloading;
        if (reloadEnded)
        {
            try { await CheckAsync(_cts.Token); }
            catch (OperationCanceledException) { }
        }
    }

    private async Task CheckAsync(CancellationToken ct)
    {
        try
        {
            _state = (await StatusClient.GetStatusAsync(ct))?.DnsmasqStatus ?? "unknown";
            _checkedAt = DateTime.Now;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _state = "unknown";
        }
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        _cts.Cancel();
        _cts.Dispose();
    }
}
