using DnsmasqWebUI.Models.Hosts;

namespace DnsmasqWebUI.Infrastructure.Serialization.Parsers.DnsmasqConfig;

/// <summary>
/// hosts(5) lines: "address name [alias…]", whitespace-separated, '#' starting a comment.
/// </summary>
public static class HostsFileLineParser
{
    /// <summary>
    /// One entry per line, numbered from 1. Blank lines, comments and lines without a name are
    /// kept as passthrough entries, so the file is written back as it was.
    /// </summary>
    public static IReadOnlyList<HostEntry> Parse(IEnumerable<string> lines) =>
        lines.Select((line, index) =>
        {
            var hash = line.IndexOf('#');
            var fields = (hash < 0 ? line : line[..hash]).Split((char[])[' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
            return fields.Length < 2
                ? new HostEntry { LineNumber = index + 1, RawLine = line, IsPassthrough = true }
                : new HostEntry
                {
                    LineNumber = index + 1,
                    Address = fields[0],
                    Names = fields[1..].ToList(),
                    RawLine = line,
                    InlineComment = hash < 0 ? null : SanitizeInlineComment(line[(hash + 1)..])
                };
        }).ToList();

    /// <summary>One line of comment text without its '#'; null when empty.</summary>
    public static string? SanitizeInlineComment(string raw)
    {
        var text = raw.Replace('\r', ' ').Replace('\n', ' ').Trim().TrimStart('#').Trim();
        return text.Length == 0 ? null : text;
    }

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
