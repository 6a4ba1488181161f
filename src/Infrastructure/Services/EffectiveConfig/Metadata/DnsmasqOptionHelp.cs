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
        _options = help.StdOut.Split('\n')
            .Select(line => HelpLine().Match(line))
            .Where(m => m.Success)
            .GroupBy(m => m.Groups[1].Value)
            .ToDictionary(g => g.Key, g => (g.First().Groups[2].Success ? g.First().Groups[2].Value : null, g.First().Groups[3].Value.Trim()));
    }

    public static (string? Argument, string Description)? Find(string optionName) =>
        _options.TryGetValue(optionName, out var help) ? help : null;

    [GeneratedRegex(@"^\s*(?:-\S,\s+)?--([A-Za-z0-9-]+)(?:=(\S+))?\s{2,}(\S.*)$")]
    private static partial Regex HelpLine();
}

/// <summary>
/// The description dnsmasq --help gives an option; null when it has none.
/// </summary>
public static class DnsmasqOptionTooltips
{
    public static string? Get(string optionName) => DnsmasqOptionHelp.Find(optionName)?.Description;
}

/// <summary>
/// The argument form dnsmasq --help gives an option (e.g. "&lt;integer&gt;"), as an input
/// placeholder; null when it takes none.
/// </summary>
public static class DnsmasqOptionPlaceholders
{
    public static string? Get(string optionName) => DnsmasqOptionHelp.Find(optionName)?.Argument;
}
