/*
 * Closes an option-help popup after a short delay: leaving the label starts a 300 ms timer,
 * entering the label again cancels it, and RequestClose closes at once. All three paths share one
 * cancellation source, so each new schedule or cancel replaces the pending timer.
 */
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public partial class OptionHelpController : ComponentBase
{
    [Parameter]
    public bool Visible { get; set; }

    [Parameter]
    public string HelpKey { get; set; } = null!;

    [Parameter]
    public string AnchorId { get; set; } = null!;

    [Parameter]
    public EventCallback OnCloseRequested { get; set; }

    [Parameter]
    public string Title { get; set; } = "Option help";

    private CancellationTokenSource? _closeCts;

    private void CancelCloseTimer()
    {
        _closeCts?.Cancel();
        _closeCts = null;
    }

    private void ScheduleClose()
    {
        // Cancel any earlier timer first so only the latest schedule can raise a close.
        _closeCts?.Cancel();
        _closeCts = new CancellationTokenSource();
        var token = _closeCts.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(300, token);
            }
            catch (OperationCanceledException)
            {
                // Pointer stayed on label or modal.
                return;
            }

            await InvokeAsync(async () =>
            {
                // The token is checked again on the renderer thread because a cancel can arrive
                // after the delay finishes but before this callback runs.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // Cleared before raising the close so a later cancel does not act on a spent
                // source.
                _closeCts = null;
                await OnCloseRequested.InvokeAsync();
            });
        }, token);
    }

    private async Task RequestClose()
    {
        CancelCloseTimer();
        await OnCloseRequested.InvokeAsync();
    }

    public void ScheduleCloseFromLabelLeave() => ScheduleClose();

    public void CancelCloseFromLabelEnter() => CancelCloseTimer();
}
