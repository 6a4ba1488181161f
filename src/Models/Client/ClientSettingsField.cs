using System.Globalization;
using DnsmasqWebUI.Models.Client.Abstractions;

namespace DnsmasqWebUI.Models.Client;

/// <summary>
/// A typed client setting. Components read <see cref="Value"/> as T; the settings modal writes
/// the untyped view, which converts the text of an input and remembers when it could not.
/// </summary>
public sealed class ClientSettingsField<T> : IClientSettingsField
{
    private readonly Func<T, string?> _validate;
    private bool _unreadable;

    public ClientSettingsField(string displayName, SettingsModalContext context, T value, Func<T, string?> validate)
    {
        DisplayName = displayName;
        Context = context;
        Value = value;
        _validate = validate;
    }

    public string DisplayName { get; }

    /// <summary>The settings modal section the field belongs to.</summary>
    public SettingsModalContext Context { get; }

    public T Value { get; set; }

    object? IClientSettingsField.Value
    {
        get => Value;
        set
        {
            try
            {
                Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)!;
                _unreadable = false;
            }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentNullException)
            {
                _unreadable = true;
            }
        }
    }

    public string? Validate() => _unreadable ? DisplayName + " must be a whole number." : _validate(Value);
}
