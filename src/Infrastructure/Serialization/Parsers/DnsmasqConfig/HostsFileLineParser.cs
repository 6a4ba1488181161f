using DnsmasqWebUI.Models.Hosts;

namespace DnsmasqWebUI.Infrastructure.Serialization.Parsers.DnsmasqConfig;

/// <summary>
/// hosts(5) lines: "address name [alias…]", whitespace-separated, '#' starting a comment.
/// </summary>
public static class HostsFileLineParser
{
    /// <summary>
    /// The line written for an entry: a passthrough line as it was, otherwise the address, the
    /// names and the inline comment.
    /// </summary>
    public static string FormatLine(HostEntry entry)
    {
        if (entry.IsPassthrough)
            return entry.RawLine ?? "";
        var line = entry.Address + " " + string.Join(' ', entry.Names);
        if (!string.IsNullOrWhiteSpace(entry.InlineComment))
            line += " # " + entry.InlineComment.Trim();
        return (entry.IsComment ? "# " : "") + line;
    }
}
