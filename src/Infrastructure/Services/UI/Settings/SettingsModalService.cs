using DnsmasqWebUI.Infrastructure.Services.UI.Settings.Abstractions;
using DnsmasqWebUI.Models.Client;

namespace DnsmasqWebUI.Infrastructure.Services.UI.Settings;

/// <summary>
/// Passes open requests from any component to MainLayout, which hosts the modal, and the close
/// back to the pages that read the settings.
/// </summary>
public class SettingsModalService : ISettingsModalService
{
    public event Action<SettingsModalContext, string?>? OpenRequested;

    public event Action? SettingsChanged;

    public void Open(SettingsModalContext context, string? title) => OpenRequested?.Invoke(context, title);

    public void NotifySettingsChanged() => SettingsChanged?.Invoke();
}
