using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;

namespace DnsmasqWebUI.Infrastructure.Services.UI.Notifications;

/// <summary>
/// The toasts of one circuit. Calls may come off the renderer's thread, so the list is locked.
/// </summary>
public class NotificationService : INotificationService
{
    private readonly object _lock = new();
    private readonly List<NotificationItem> _items = new();
    private int _nextId;

    public event EventHandler? NotificationsChanged;

    public void ShowSuccess(string message) => Add(NotificationKind.Success, message);

    public void ShowError(string message) => Add(NotificationKind.Error, message);

    public void ShowWarning(string message) => Add(NotificationKind.Warning, message);

    public void ShowInfo(string message) => Add(NotificationKind.Info, message);

    public IReadOnlyList<NotificationItem> GetSnapshot()
    {
        lock (_lock)
            return _items.ToList();
    }

    public void Dismiss(int id)
    {
        lock (_lock)
        {
            if (_items.RemoveAll(i => i.Id == id) == 0)
                return;
        }
        NotificationsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void Add(NotificationKind kind, string message)
    {
        lock (_lock)
            _items.Add(new NotificationItem(++_nextId, kind, message));
        NotificationsChanged?.Invoke(this, EventArgs.Empty);
    }
}
