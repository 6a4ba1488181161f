/*
 * Renders the current notifications as a polite live region of toast components, working from a
 * local copy of the notification service's snapshot. On init it subscribes to the service's change
 * event and takes a first snapshot. Each change event replaces that copy and queues a re-render. A
 * toast's dismiss request is passed to the service by Id, and Dispose unsubscribes from the
 * service's event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DnsmasqWebUI.Components.Shared;

public class NotificationHost : ComponentBase, IDisposable
{
    [Inject]
    private INotificationService NotificationService { get; set; } = default!;

    private List<NotificationItem> _toasts = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no toasts nothing is rendered, not even the container div.
        if (_toasts.Count == 0)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "notification-host");
        builder.AddAttribute(2, "aria-live", "polite");
        builder.AddAttribute(3, "b-bujz05zec7");
        foreach (var toast in _toasts)
        {
            builder.OpenComponent<NotificationToast>(4);
            builder.AddComponentParameter(5, nameof(NotificationToast.Id), toast.Id);
            builder.AddComponentParameter(6, nameof(NotificationToast.Kind), toast.Kind);
            builder.AddComponentParameter(7, nameof(NotificationToast.Message), toast.Message);
            // Every toast gets the same fixed 4500 ms auto-dismiss delay.
            builder.AddComponentParameter(8, nameof(NotificationToast.AutoDismissMs), 4500);
            builder.AddComponentParameter(9, nameof(NotificationToast.OnDismissRequested),
                EventCallback.Factory.Create<int>(this, Dismiss));
            // Keying by Id keeps each toast component instance, and its pending timer, tied to its
            // own notification when earlier toasts are removed.
            builder.SetKey(toast.Id);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        NotificationService.NotificationsChanged += OnNotificationsChanged;
        // ToList gives the component its own list, so the collection being rendered is only
        // replaced here and in the change handler.
        _toasts = NotificationService.GetSnapshot().ToList();
    }

    private void OnNotificationsChanged(object? sender, EventArgs e)
    {
        _toasts = NotificationService.GetSnapshot().ToList();
        // The event may be raised outside the renderer's context, so the re-render is marshalled
        // through InvokeAsync and not awaited.
        _ = InvokeAsync(StateHasChanged);
    }

    private async Task Dismiss(int id)
    {
        NotificationService.Dismiss(id);
        // Re-render after asking the service to drop the notification.
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        NotificationService.NotificationsChanged -= OnNotificationsChanged;
    }
}
