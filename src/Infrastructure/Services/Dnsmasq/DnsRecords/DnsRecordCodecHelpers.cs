using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

internal static class DnsRecordCodecHelpers
{
    /// <summary>
    /// A row read from a saved line: editable unless its line is in a read-only file. The page's
    /// projection sets its occurrence id and draft state.
    /// </summary>
    public static DnsRecordRow BaseRow(string optionName, DnsRecordFamily family, int indexInOption, string rawValue,
        ConfigValueSource? source, DnsRecordPayload payload, string summary) =>
        new($"{optionName}:{indexInOption}", $"{optionName}:{indexInOption}", optionName, family, indexInOption, rawValue,
            source?.FilePath, source is null ? null : $"{source.FileName}:{source.LineNumber}", source, false,
            source?.IsReadOnly != true, payload, [], summary);

    /// <summary>Fields of a comma-separated value; missing ones are "".</summary>
    public static string[] Fields(string value, int count)
    {
        var parts = value.Split(',', count, StringSplitOptions.TrimEntries);
        return parts.Concat(Enumerable.Repeat("", Math.Max(0, count - parts.Length))).ToArray();
    }

    public static string? NullIfEmpty(string value) => value.Length == 0 ? null : value;

    /// <summary>Joins fields, dropping empty trailing ones.</summary>
    public static string JoinTrimmed(params string?[] fields)
    {
        var list = fields.Select(f => f ?? "").ToList();
        while (list.Count > 1 && list[^1].Length == 0)
            list.RemoveAt(list.Count - 1);
        return string.Join(",", list);
    }
}
