namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;

/// <summary>
/// Extended multi-value validator: normalized value against the current set, with an optional
/// index of the item being edited.
/// </summary>
public interface IMultiValueOptionValidator
{
    /// <summary>
    /// A null editIndex means the item is new rather than an edit of an existing entry.
    /// </summary>
    string? ValidateItem(string? normalized, IReadOnlyList<string> current, int? editIndex = null);
}
