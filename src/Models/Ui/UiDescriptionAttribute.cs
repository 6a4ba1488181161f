namespace DnsmasqWebUI.Models.Ui;

/// <summary>
/// The one-line description of an enum value in the UI.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class UiDescriptionAttribute(string description) : Attribute
{
    public string Description { get; } = description;
}
