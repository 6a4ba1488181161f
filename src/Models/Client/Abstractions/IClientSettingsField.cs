namespace DnsmasqWebUI.Models.Client.Abstractions;

/// <summary>
/// Field in the settings modal with a display name and a value plus validation.
/// </summary>
public interface IClientSettingsField
{
    string DisplayName { get; }

    /// <summary>
    /// Untyped so one modal can edit fields of different types.
    /// </summary>
    object? Value { get; set; }

    /// <summary>
    /// <c>null</c> when valid; otherwise a message for the UI.
    /// </summary>
    string? Validate();
}
