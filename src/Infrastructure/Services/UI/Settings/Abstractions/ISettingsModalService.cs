/*
 * Declares a scoped service for the shared settings modal: Open's context and optional title match
 * OpenRequested's parameters, and NotifySettingsChanged pairs with the parameterless
 * SettingsChanged event.
 */
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Client;

namespace DnsmasqWebUI.Infrastructure.Services.UI.Settings.Abstractions;

/// <summary>
/// Opens the shared settings modal.
/// </summary>
public interface ISettingsModalService : IApplicationScopedService
{
    event Action<SettingsModalContext, string?>? OpenRequested;
    event Action? SettingsChanged;

    void Open(SettingsModalContext context, string? title);

    void NotifySettingsChanged();
}
