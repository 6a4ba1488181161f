namespace DnsmasqWebUI.Models.Ui;

/// <summary>
/// The short label of an enum value in the UI.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class UiLabelAttribute(string label) : Attribute
{
    public string Label { get; } = label;
}
