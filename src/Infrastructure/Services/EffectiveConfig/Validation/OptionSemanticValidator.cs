using System.Net;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation;

/// <summary>
/// Checks a value by its option's validation semantics (empty, path existence, IP address), then
/// by the option's own handler, if one is registered.
/// </summary>
public sealed class OptionSemanticValidator(IEnumerable<IOptionSemanticHandler> handlers) : IOptionSemanticValidator
{
    public string? ValidateSingle(string optionName, object? value, OptionValidationSemantics semantics)
    {
        var text = value as string;
        if (value is null || (text is not null && text.Length == 0))
            return semantics.AllowEmpty ? null : $"{optionName} needs a value.";
        return (text is null ? null : Check(optionName, text, semantics))
            ?? handlers.FirstOrDefault(h => h.CanHandle(optionName))?.ValidateSingle(value);
    }

    public string? ValidateMultiItem(string optionName, string? value, OptionValidationSemantics semantics)
    {
        var text = value?.Trim() ?? "";
        if (text.Length == 0)
            return $"{optionName} value cannot be empty.";
        return Check(optionName, text, semantics)
            ?? handlers.FirstOrDefault(h => h.CanHandle(optionName))?.ValidateMultiItem(text);
    }

    private static string? Check(string optionName, string text, OptionValidationSemantics semantics) => semantics.Kind switch
    {
        OptionValidationKind.IpAddress when !IPAddress.TryParse(text, out _) => $"{optionName}: '{text}' is not an IP address.",
        OptionValidationKind.Path or OptionValidationKind.FilePath or OptionValidationKind.DirectoryPath => CheckPath(text, semantics),
        _ => null
    };

    private static string? CheckPath(string path, OptionValidationSemantics semantics)
    {
        var exists = semantics.Kind switch
        {
            OptionValidationKind.FilePath => File.Exists(path),
            OptionValidationKind.DirectoryPath => Directory.Exists(path),
            _ => File.Exists(path) || Directory.Exists(path)
        };
        return semantics.PathPolicy switch
        {
            PathExistencePolicy.MustExist when !exists => $"{path} does not exist.",
            PathExistencePolicy.ParentMustExist when !Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(path))) =>
                $"The folder of {path} does not exist.",
            _ => null
        };
    }
}
