namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

/// <summary>
/// A request to show (or, on mouse leave, to close) the help popover of an option label.
/// </summary>
public sealed class ConfigOptionHelpRequestEventArgs
{
    public string? HelpKey { get; init; }
    public string? OptionLabel { get; init; }
    public string? AnchorId { get; init; }
    public bool IsLabelMouseLeave { get; init; }
}
