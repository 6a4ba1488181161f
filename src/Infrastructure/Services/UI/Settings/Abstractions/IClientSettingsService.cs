using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Client;

namespace DnsmasqWebUI.Infrastructure.Services.UI.Settings.Abstractions;

/// <summary>
/// Client-side settings persistence.
/// </summary>
public interface IClientSettingsService : IApplicationScopedService
{
    /// <summary>
    /// Loads persisted settings.
    /// </summary>
    Task<ClientSettings> LoadSettingsAsync();

    /// <summary>
    /// Persists settings.
    /// </summary>
    Task SaveSettingsAsync(ClientSettings settings);
}
