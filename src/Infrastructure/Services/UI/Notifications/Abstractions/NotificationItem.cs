namespace DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;

/// <summary>
/// One toast: the id that Dismiss takes, its kind and its text.
/// </summary>
public record NotificationItem(int Id, NotificationKind Kind, string Message);
