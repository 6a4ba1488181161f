using System.Text.RegularExpressions;
using DnsmasqWebUI.Infrastructure.Shell.Abstractions;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;

/// <summary>
/// Each option's argument form and one-line description, read once from the installed dnsmasq's
/// own --help ("-c, --cache-size=&lt;integer&gt;   Specify the size of the cache…").
/// </summary>
public static partial class DnsmasqOptionHelp
{
    private static IReadOnlyDictionary<string, (string? Argument, string Description)> _options =
        new Dictionary<string, (string?, string)>();

    public static async Task LoadAsync(IShellCommandRunner shell, string dnsmasqPath)
    {
        var help = await shell.RunAsync(IShellCommandRunner.Quote(dnsmasqPath) + " --help");
        var lines = help.StdOut.Split('\n');
        // dnsmasq pads each option with its argument to one width, cutting a longer argument off
        // there, so every description starts at the column of the first plain line's.
        var column = lines.Select(line => DescriptionColumn().Match(line)).FirstOrDefault(m => m.Success)?.Length ?? 0;
        _options = lines
            .Where(line => line.Length > column)
            .Select(line => (Match: HelpLine().Match(line[..column]), Description: line[column..].Trim()))
            .Where(h => h.Match.Success)
            .GroupBy(h => h.Match.Groups[1].Value)
            .ToDictionary(g => g.Key, g => (g.First().Match.Groups[2].Value.Trim() is { Length: > 0 } argument ? argument : null, g.First().Description));
    }

    public static (string? Argument, string Description)? Find(string optionName) =>
        _options.TryGetValue(optionName, out var help) ? help : null;

    /// <summary>The option and its argument, without the "=" of a required one ("[=&lt;integer&gt;]" stays).</summary>
    [GeneratedRegex(@"^\s*(?:-\S,\s+)?--([A-Za-z0-9-]+)=?(.*)$")]
    private static partial Regex HelpLine();

    [GeneratedRegex(@"^\s*(?:-\S,\s+)?--\S+\s{2,}(?=\S)")]
    private static partial Regex DescriptionColumn();
}
