using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Infrastructure.Serialization.Parsers.DnsmasqConfig;

/// <summary>
/// Reads dnsmasq config files as dnsmasq does: one option per line, "key" or "key=value", a '#'
/// at the start or after whitespace (outside double quotes) starts a comment, and conf-file= and
/// conf-dir= include other files at the place they appear.
/// </summary>
public static class DnsmasqConfIncludeParser
{
    /// <summary>
    /// The files dnsmasq loads from the main config, in load order. conf-dir reads the directory's
    /// files in name order, skipping names ending in '~', starting with '.', or starting and ending
    /// with '#'; its extensions are skipped, or with "*.ext" the only ones read. dnsmasq takes a
    /// relative path from its working directory, which is not known here, so it is taken from the
    /// directory of the file that names it. Each file is read once.
    /// </summary>
    public static IReadOnlyList<(string Path, DnsmasqConfFileSource Source)> ResolveConfigFiles(string mainConfigPath)
    {
        var files = new List<(string Path, DnsmasqConfFileSource Source)>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        Visit(Path.GetFullPath(mainConfigPath), DnsmasqConfFileSource.Main);
        return files;

        void Visit(string path, DnsmasqConfFileSource source)
        {
            if (!seen.Add(path))
                return;
            files.Add((path, source));
            if (!File.Exists(path))
                return;
            var directory = Path.GetDirectoryName(path) ?? "/";
            foreach (var line in File.ReadLines(path))
            {
                if (!TryParseLine(line, out var key, out var value) || string.IsNullOrEmpty(value))
                    continue;
                if (key == "conf-file")
                    Visit(Path.GetFullPath(value, directory), DnsmasqConfFileSource.ConfFile);
                else if (key == "conf-dir")
                    foreach (var file in ListConfDir(value, directory))
                        Visit(file, DnsmasqConfFileSource.ConfDir);
            }
        }
    }

    /// <summary>The files a conf-dir=&lt;dir&gt;[,&lt;ext&gt;...] value names, in name order.</summary>
    public static IEnumerable<string> ListConfDir(string value, string baseDirectory)
    {
        var parts = value.Split(',', StringSplitOptions.TrimEntries);
        var directory = Path.GetFullPath(parts[0], baseDirectory);
        if (!Directory.Exists(directory))
            return [];
        var only = parts.Skip(1).Where(p => p.StartsWith("*.")).Select(p => p[1..]).ToList();
        var skipped = parts.Skip(1).Where(p => p.Length > 0 && !p.StartsWith("*.")).ToList();
        return Directory.GetFiles(directory)
            .Where(f =>
            {
                var name = Path.GetFileName(f);
                if (name.EndsWith('~') || name.StartsWith('.') || (name.Length > 1 && name.StartsWith('#') && name.EndsWith('#')))
                    return false;
                return only.Count > 0 ? only.Any(e => name.EndsWith(e, StringComparison.Ordinal)) : !skipped.Any(e => name.EndsWith(e, StringComparison.Ordinal));
            })
            .Order(StringComparer.Ordinal);
    }

    /// <summary>
    /// Splits one config line into its option name and value: null for a bare key ("no-hosts"),
    /// the text after '=' trimmed otherwise, quotes kept. False for blank and comment lines.
    /// </summary>
    public static bool TryParseLine(string line, out string key, out string? value)
    {
        var text = StripComment(line).Trim();
        key = "";
        value = null;
        if (text.Length == 0)
            return false;
        var eq = text.IndexOf('=');
        key = (eq < 0 ? text : text[..eq]).Trim();
        if (eq >= 0)
            value = text[(eq + 1)..].Trim();
        return key.Length > 0;
    }

    /// <summary>
    /// Every occurrence of an option across the files in order, with its file and 1-based line;
    /// a bare key gives "". A source outside the managed file is read-only.
    /// </summary>
    public static IReadOnlyList<(string Value, ConfigValueSource Source)> GetMultiValueFromConfigFilesWithSource(
        IReadOnlyList<string> paths,
        IReadOnlyDictionary<string, string[]> pathToLines,
        string optionName,
        string managedFilePath)
    {
        var found = new List<(string Value, ConfigValueSource Source)>();
        foreach (var path in paths)
        {
            if (!pathToLines.TryGetValue(path, out var lines))
                continue;
            for (var i = 0; i < lines.Length; i++)
            {
                if (TryParseLine(lines[i], out var key, out var value) && key == optionName)
                    found.Add((value ?? "", new ConfigValueSource(path, i + 1, !IsSamePath(path, managedFilePath))));
            }
        }
        return found;
    }

    /// <summary>
    /// The addn-hosts paths in order. Like every option, a line is read-only outside the managed
    /// file, also when it names the managed hosts file: the app writes that file, not the line.
    /// </summary>
    public static IReadOnlyList<(string Path, ConfigValueSource Source)> GetAddnHostsPathsFromConfigFilesWithSource(
        IReadOnlyList<string> paths,
        IReadOnlyDictionary<string, string[]> pathToLines,
        string managedFilePath,
        string managedHostsFilePath) =>
        GetMultiValueFromConfigFilesWithSource(paths, pathToLines, "addn-hosts", managedFilePath)
            .Where(t => t.Value.Length > 0)
            .ToList();

    /// <summary>The last dhcp-leasefile= line wins; (null, null) when there is none.</summary>
    public static (string? Path, ConfigValueSource? Source) GetDhcpLeaseFilePathFromConfigFilesWithSource(
        IReadOnlyList<string> paths,
        IReadOnlyDictionary<string, string[]> pathToLines,
        string managedFilePath)
    {
        var all = GetMultiValueFromConfigFilesWithSource(paths, pathToLines, "dhcp-leasefile", managedFilePath);
        return all.Count == 0 ? (null, null) : (all[^1].Value, all[^1].Source);
    }

    public static bool IsSamePath(string? a, string? b) =>
        !string.IsNullOrWhiteSpace(a) && !string.IsNullOrWhiteSpace(b)
        && string.Equals(Path.GetFullPath(a.Trim()), Path.GetFullPath(b.Trim()), StringComparison.Ordinal);

    private static string StripComment(string line)
    {
        var quoted = false;
        for (var i = 0; i < line.Length; i++)
        {
            if (line[i] == '"')
                quoted = !quoted;
            else if (!quoted && line[i] == '#' && (i == 0 || char.IsWhiteSpace(line[i - 1])))
                return line[..i];
        }
        return line;
    }
}
