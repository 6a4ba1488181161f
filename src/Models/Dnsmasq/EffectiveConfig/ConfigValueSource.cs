namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

/// <summary>
/// The file and 1-based line an option value comes from. Only a value in the app's managed file
/// is editable; every other file is read-only.
/// </summary>
public sealed record ConfigValueSource(string FilePath, int LineNumber, bool IsReadOnly)
{
    public string FileName => Path.GetFileName(FilePath);

    /// <summary>Where a read-only value is set; null for an editable one.</summary>
    public string? GetReadOnlyTooltip() =>
        IsReadOnly ? $"Read-only: set in {FilePath}:{LineNumber}. Edit that file to change it." : null;
}

/// <summary>
/// One occurrence of a repeatable option; Source is null for a value not in any file yet.
/// </summary>
public sealed record ValueWithSource(string Value, ConfigValueSource? Source);

/// <summary>
/// One addn-hosts path with the line that names it.
/// </summary>
public sealed record PathWithSource(string Path, ConfigValueSource? Source);
