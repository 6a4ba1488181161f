using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DnsmasqWebUI.Components.EffectiveConfig;

/// <summary>
/// Controls the hover popover for a single readonly (○) row.
///
/// Keeps the popover open when the cursor moves from the row badge into the
/// popover itself via a short debounce: leaving the row badge or the popover
/// schedules a close, which is cancelled if the cursor enters the popover
/// (or the badge again) within 300 ms.
/// </summary>
public class ReadonlyPopoverController : ComponentBase
{
    [Parameter] public bool                 Visible        { get; set; }
    [Parameter] public string?              AnchorId       { get; set; }
    [Parameter] public string               OptionName     { get; set; } = "";
    [Parameter] public ConfigValueSource    Source         { get; set; }
    [Parameter] public object?              Value          { get; set; }
    [Parameter] public string?              ManagedFilePath { get; set; }
    [Parameter] public EventCallback        OnCloseRequested { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so Blazor's diffing can match each parameter across
        // renders.
        builder.OpenComponent<ReadonlyEditPopover>(0);
        builder.AddComponentParameter(1, "Visible", Visible);
        builder.AddComponentParameter(2, "AnchorId", AnchorId);
        builder.AddComponentParameter(3, "Source", Source);
        builder.AddComponentParameter(4, "OptionName", OptionName);
        builder.AddComponentParameter(5, "Value", Value);
        builder.AddComponentParameter(6, "ManagedFilePath", ManagedFilePath);
        builder.AddComponentParameter(7, "OnClose", EventCallback.Factory.Create(this, RequestClose));
        builder.AddComponentParameter(8, "OnMouseEnterPopover", EventCallback.Factory.Create(this, CancelCloseTimer));
        builder.AddComponentParameter(9, "OnMouseLeavePopover", EventCallback.Factory.Create(this, ScheduleClose));
        builder.CloseComponent();
    }

    // Called by parent rows when cursor leaves their badge
    public void ScheduleCloseFromBadgeLeave() => ScheduleClose();

    // Called by parent rows when cursor enters their badge
    public void CancelCloseFromBadgeEnter() => CancelCloseTimer();

    // ── Internal debounce logic ───────────────────────────────────────────────

    private CancellationTokenSource? _closeCts;

    private void CancelCloseTimer()
    {
        _closeCts?.Cancel();
        _closeCts = null;
    }

    private void ScheduleClose()
    {
        // Only one close is ever pending: each leave cancels the previous timer and restarts the
        // 300 ms window.
        CancelCloseTimer();
        _closeCts = new CancellationTokenSource();
        var token = _closeCts.Token;

        // Task.Run leaves the renderer's context, so the close is sent back through InvokeAsync
        // before the parent callback runs.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(300, token);
                // Catches a cancel that arrives after the delay has finished but before the close
                // is sent.
                if (!token.IsCancellationRequested)
                    await InvokeAsync(async () => await RequestClose());
            }
            catch (OperationCanceledException) { /* normal — mouse re-entered */ }
        }, token);
    }

    private async Task RequestClose()
    {
        // An explicit close also drops any pending timer, so a scheduled close does not fire a
        // second time.
        CancelCloseTimer();
        await OnCloseRequested.InvokeAsync();
    }
}
