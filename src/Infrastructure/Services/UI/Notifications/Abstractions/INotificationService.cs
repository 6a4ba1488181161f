/*
 * Declares a scoped service for UI notifications, with one show method per NotificationKind value,
 * a snapshot read of current items, dismissal by integer id, and a change event.
 */
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;

namespace DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;

public interface INotificationService : IApplicationScopedService
{
    event EventHandler? NotificationsChanged;

    void ShowSuccess(string message);

    void ShowError(string message);

    void ShowWarning(string message);

    void ShowInfo(string message);

    IReadOnlyList<NotificationItem> GetSnapshot();

    void Dismiss(int id);
}

public enum NotificationKind
{
    Success,
    Error,
    Warning,
    Info
}
