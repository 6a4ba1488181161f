using System.Text.RegularExpressions;

namespace DnsmasqWebUI.Infrastructure.Serialization.Parsers.EffectiveConfig;

/// <summary>
/// An RR type as dnsmasq takes it: a mnemonic (A, TXT, ANY, …) or a decimal type number.
/// </summary>
public static partial class DnsmasqRrTypeSyntax
{
    public static bool IsValidRrType(string part) => RrType().IsMatch(part);

    [GeneratedRegex("^([A-Za-z][A-Za-z0-9]*|[0-9]+)$")]
    private static partial Regex RrType();
}
