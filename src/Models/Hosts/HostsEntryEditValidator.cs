using System.Net;
using System.Text.RegularExpressions;

namespace DnsmasqWebUI.Models.Hosts;

/// <summary>
/// Checks a hosts entry being edited: an IPv4 (four parts) or IPv6 address, and at least one
/// valid host name.
/// </summary>
public static partial class HostsEntryEditValidator
{
    public static IReadOnlyList<string> GetAddressFieldErrors(string address)
    {
        var text = address.Trim();
        if (text.Length == 0)
            return ["Address is required."];
        var looksLikeAddress = text.Contains(':') || text.Split('.').Length == 4;
        return looksLikeAddress && IPAddress.TryParse(text, out _) ? [] : [$"'{text}' is not an IPv4 or IPv6 address."];
    }

    public static IReadOnlyList<string> GetHostnameFieldErrors(IReadOnlyList<string> names)
    {
        if (names.Count == 0)
            return ["At least one name is required."];
        return names.Where(n => !HostName().IsMatch(n)).Select(n => $"'{n}' is not a valid host name.").ToList();
    }

    public static IReadOnlyList<string> GetErrors(string address, IReadOnlyList<string> names) =>
        [.. GetAddressFieldErrors(address), .. GetHostnameFieldErrors(names)];

    public static bool IsValid(string address, IReadOnlyList<string> names) => GetErrors(address, names).Count == 0;

    /// <summary>Dot-separated labels of letters, digits and '-', 1 to 63 characters each.</summary>
    [GeneratedRegex(@"^(?=.{1,253}$)[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?)*\.?$")]
    private static partial Regex HostName();
}
