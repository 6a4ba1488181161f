/*
 * Renders one notification as an alert with an icon chosen by its kind, the message text and a
 * dismiss button. The toast never removes itself: a click on the button and the optional timer
 * both invoke OnDismissRequested with the toast's Id and leave removal to the parent. The timer
 * starts once, after the first render, and only when AutoDismissMs is positive.
 */
using System;
using System.Threading.Tasks;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.Shared;

public class NotificationToast : ComponentBase
{
    private const string ScopeAttribute = "b-5p9kpxglau";

    [Parameter]
    public NotificationKind Kind { get; set; }

    [Parameter]
    public string Message { get; set; } = "";

    [Parameter]
    public int AutoDismissMs { get; set; } = 4500;

    [Parameter]
    public int Id { get; set; }

    [Parameter]
    public EventCallback<int> OnDismissRequested { get; set; }

    /// <summary>
    /// Any kind outside the four handled values shows a bullet.
    /// </summary>
    private string Icon => Kind switch
    {
        NotificationKind.Success => "✓",
        NotificationKind.Error => "✕",
        NotificationKind.Warning => "⚠",
        NotificationKind.Info => "ℹ",
        _ => "•"
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The modifier class comes from the lowercased enum name, e.g. Kind Warning gives
        // "notification-toast notification-toast-warning".
        builder.AddAttribute(1, "class", $"notification-toast notification-toast-{Kind.ToString().ToLowerInvariant()}");
        builder.AddAttribute(2, "role", "alert");
        builder.AddAttribute(3, ScopeAttribute);
        builder.AddMarkupContent(4, "<span class=\"notification-toast-accent\" aria-hidden=\"true\" b-5p9kpxglau></span>\n    ");

        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "notification-toast-icon");
        builder.AddAttribute(7, "aria-hidden", "true");
        builder.AddAttribute(8, ScopeAttribute);
        builder.AddContent(9, Icon);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n    ");

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "notification-toast-message");
        builder.AddAttribute(13, ScopeAttribute);
        builder.AddContent(14, Message);
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n    ");

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "notification-toast-dismiss");
        builder.AddAttribute(19, "aria-label", "Dismiss");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
        builder.AddAttribute(21, ScopeAttribute);
        builder.AddMarkupContent(22, "×");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Checking firstRender keeps later re-renders from starting extra timers, and zero or a
        // negative AutoDismissMs turns auto-dismiss off.
        if (firstRender && AutoDismissMs > 0)
        {
            // Not awaited, so the render cycle is not held up for the delay.
            _ = ScheduleAutoDismiss();
        }
    }

    private async Task ScheduleAutoDismiss()
    {
        try
        {
            await Task.Delay(AutoDismissMs);
            // The continuation after Task.Delay may not run on the renderer's context, so the
            // callback is invoked through InvokeAsync.
            await InvokeAsync(() => OnDismissRequested.InvokeAsync(Id));
        }
        catch (TaskCanceledException)
        {
        }
    }

    private async Task Dismiss()
    {
        await OnDismissRequested.InvokeAsync(Id);
    }
}
