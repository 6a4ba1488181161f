namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

/// <summary>
/// One value of a repeatable option in its current (draft-aware) list: its place, the line it was
/// read from (none for a value only in the draft) and an id that stays the same for the same list.
/// </summary>
public sealed record ConfigValueOccurrence(string OccurrenceId, int EffectiveIndex, string Value, ConfigValueSource? Source, bool IsDraftOnly)
{
    /// <summary>
    /// Pairs each current value with the first unused saved item of the same text. The id is
    /// "option|k|value", k counting the same value earlier in the list, so it can be computed again
    /// from the same list when the user clicks.
    /// </summary>
    public static IReadOnlyList<ConfigValueOccurrence> Project(string optionName, IReadOnlyList<ValueWithSource> saved, IReadOnlyList<string> current)
    {
        var unused = saved.ToList();
        var seen = new Dictionary<string, int>(StringComparer.Ordinal);
        return current.Select((value, index) =>
        {
            var match = unused.FirstOrDefault(i => i.Value == value);
            if (match is not null)
                unused.Remove(match);
            seen[value] = seen.GetValueOrDefault(value) + 1;
            return new ConfigValueOccurrence($"{optionName}|{seen[value] - 1}|{value}", index, value, match?.Source, match is null);
        }).ToList();
    }
}
