/*
 * Layout that hosts the settings modal. It subscribes to the modal service in OnInitialized, and
 * on each open request it stores the requested context and title and shows the modal. Closing
 * hides the modal and tells the service that settings changed. Dispose removes the handler so that
 * later requests no longer reach a disposed layout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Updates.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.UI.Settings.Abstractions;
using DnsmasqWebUI.Models.Client;
using DnsmasqWebUI.Components.Modals;

namespace DnsmasqWebUI.Components.Layout;

/// <summary>
/// Main layout wrapper with responsive sidebar and notification display.
/// </summary>
public partial class MainLayout : LayoutComponentBase, IDisposable
{
    [Inject] private ISettingsModalService SettingsModalService { get; set; } = null!;
    private bool _settingsModalOpen;
    private SettingsModalContext _settingsModalContext = SettingsModalContext.All;
    private string _settingsModalTitle = "Settings";

    protected override void OnInitialized()
    {
        SettingsModalService.OpenRequested += OnSettingsOpenRequested;
    }

    private void OnSettingsOpenRequested(SettingsModalContext context, string title)
    {
        _settingsModalContext = context;
        _settingsModalTitle = title;
        _settingsModalOpen = true;
        StateHasChanged();
    }

    private async Task CloseSettingsModal()
    {
        _settingsModalOpen = false;
        // This is raised on every close, whatever the user did in the modal, so listeners can
        // reload settings.
        SettingsModalService.NotifySettingsChanged();
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        SettingsModalService.OpenRequested -= OnSettingsOpenRequested;
    }
}
