using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Readonly;

/// <summary>
/// The help shown for a value set in a read-only file: where it is, a command that removes that
/// line, and the line that sets the value in the managed file instead. "" hides a block.
/// </summary>
public static class ReadonlyConfigCommandGenerator
{
    public static string GetEditFileHint(ConfigValueSource source) =>
        $"Set in {source.FilePath} line {source.LineNumber}. Edit that file to change it.";

    public static string GetRemoveLineCommand(ConfigValueSource source, string optionName) =>
        source.LineNumber > 0 ? $"sudo sed -i '{source.LineNumber}d' '{source.FilePath.Replace("'", "'\\''")}'" : "";

    /// <summary>The dnsmasq line for the value: key=value, a bare key for "" or true, nothing for false or null.</summary>
    public static string GetOverrideLine(string optionName, object? value, string? managedFilePath)
    {
        if (string.IsNullOrEmpty(managedFilePath))
            return "";
        return value switch
        {
            null or false => "",
            true or "" => optionName,
            ExplicitToggleState state => EffectiveConfigWriteSemantics.GetInversePairKeys(optionName) is { } keys
                ? state switch { ExplicitToggleState.Enabled => keys.PositiveKey, ExplicitToggleState.Disabled => keys.NegativeKey, _ => "" }
                : "",
            IEnumerable<string> items => string.Join('\n', items.Select(i => $"{optionName}={i}")),
            _ => $"{optionName}={value}"
        };
    }

    public static string GetOverrideHint(string optionName, object? value, string? managedFilePath) =>
        GetOverrideLine(optionName, value, managedFilePath).Length == 0
            ? ""
            : $"…or remove it there and add this line to {Path.GetFileName(managedFilePath)}:";
}
