namespace DnsmasqWebUI.Models.Hosts;

/// <summary>
/// One line of a hosts file. A passthrough line (blank, comment or unreadable) is kept only to be
/// written back as it was (RawLine); it is never shown as a host.
/// </summary>
public class HostEntry
{
    public int LineNumber { get; set; }

    /// <summary>Row id; empty for a line read from the file, "new:…" for a line added in the UI.</summary>
    public string? Id { get; set; } = "";

    public string Address { get; set; } = "";

    public List<string> Names { get; set; } = new();

    public string? RawLine { get; set; }

    public bool IsComment { get; set; }

    public bool IsPassthrough { get; set; }

    /// <summary>Text after '#' on the same line.</summary>
    public string? InlineComment { get; set; }
}
