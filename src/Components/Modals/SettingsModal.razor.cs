/*
 * Drives the client settings modal. On opening, it copies each field's current value into a string
 * draft kept per field. Save writes the drafts back field by field, keeps the old value wherever
 * validation fails, then persists all values. The fields list, drafts and errors are filled on
 * opening, so Save relies on the modal having opened first.
 */
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.UI.Settings.Abstractions;
using DnsmasqWebUI.Models.Client;
using DnsmasqWebUI.Models.Client.Abstractions;
using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Components.Modals;

/// <summary>
/// Edits the client settings of one context (All shows every field). Save keeps each valid
/// value and persists them; an invalid value keeps its old one and shows the field's message.
/// </summary>
public partial class SettingsModal : ComponentBase
{
    [Inject] private IClientSettingsService ClientSettingsService { get; set; } = default!;
    [Inject] private INotificationService NotificationService { get; set; } = default!;

    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public SettingsModalContext SettingsContext { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    private List<IClientSettingsField> _fields = new();
    private readonly Dictionary<IClientSettingsField, string> _drafts = new();
    private readonly Dictionary<IClientSettingsField, string> _errors = new();
    private bool _wasVisible;

    protected override void OnParametersSet()
    {
        // The drafts are taken from the current values each time the modal opens.
        if (IsVisible && !_wasVisible)
        {
            _fields = ClientSettingsFields.For(SettingsContext).ToList();
            _drafts.Clear();
            _errors.Clear();
            foreach (var field in _fields)
                _drafts[field] = Convert.ToString(field.Value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
        }
        _wasVisible = IsVisible;
    }

    private async Task SaveAsync()
    {
        _errors.Clear();
        foreach (var field in _fields)
        {
            var previous = field.Value;
            field.Value = _drafts[field];
            if (field.Validate() is { } error)
            {
                _errors[field] = error;
                // Restoring the previous value stops an invalid draft from reaching the saved
                // settings, while valid fields in the same pass still go through.
                field.Value = previous;
            }
        }
        try
        {
            // Saving runs even when some fields failed, so the valid ones persist; only the two
            // browser interop failures are caught and shown as a notification.
            await ClientSettingsService.SaveSettingsAsync(ClientSettingsFields.ToSettings());
        }
        catch (Exception e) when (e is Microsoft.JSInterop.JSException or Microsoft.JSInterop.JSDisconnectedException)
        {
            NotificationService.ShowError("Settings could not be stored in the browser: " + e.Message);
        }
        // The modal stays open while any field has an error so its message can be seen; a failed
        // browser save alone still closes it.
        if (_errors.Count == 0)
            await CloseAsync();
    }

    private Task CloseAsync() => OnClose.InvokeAsync();
}
