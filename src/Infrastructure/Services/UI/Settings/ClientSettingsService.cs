using System.Text.Json;
using DnsmasqWebUI.Infrastructure.Services.UI.Settings.Abstractions;
using DnsmasqWebUI.Models.Client;
using Microsoft.JSInterop;

namespace DnsmasqWebUI.Infrastructure.Services.UI.Settings;

/// <summary>
/// Keeps the client settings in the browser's localStorage and copies them into
/// <see cref="ClientSettingsFields"/> when they are loaded.
/// </summary>
public class ClientSettingsService(IJSRuntime js) : IClientSettingsService
{
    private const string StorageKey = "dnsmasq-webui.client-settings";

    /// <summary>Never throws: without a browser or readable stored JSON the current values stay.</summary>
    public async Task<ClientSettings> LoadSettingsAsync()
    {
        try
        {
            var json = await js.InvokeAsync<string?>("localStorage.getItem", StorageKey);
            if (!string.IsNullOrEmpty(json) && JsonSerializer.Deserialize<ClientSettings>(json) is { } stored)
                ClientSettingsFields.Apply(stored);
        }
        catch (Exception e) when (e is JSException or JsonException or InvalidOperationException or JSDisconnectedException or TaskCanceledException)
        {
        }
        return ClientSettingsFields.ToSettings();
    }

    public async Task SaveSettingsAsync(ClientSettings settings)
    {
        ClientSettingsFields.Apply(settings);
        await js.InvokeVoidAsync("localStorage.setItem", StorageKey, JsonSerializer.Serialize(settings));
    }
}
