using DnsmasqWebUI.Infrastructure.Serialization.Parsers.DnsmasqConfig;

namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

/// <summary>
/// One line of the managed hosts diff shown before saving.
/// </summary>
public sealed record ManagedHostsLineDiff(ManagedHostsLineDiffKind Kind, string? BeforeLine, string? AfterLine);

/// <summary>
/// Compares the old and new managed hosts lines: an entry with the same id and other text is
/// Modified, other lines are Added or Removed, and equal lines in another order give one
/// OrderOnly.
/// </summary>
public static class ManagedHostsPendingChangeDiff
{
    public static IReadOnlyList<ManagedHostsLineDiff> Build(PendingManagedHostsChange change)
    {
        string Key(Models.Hosts.HostEntry e) => string.IsNullOrEmpty(e.Id) ? "managed:" + e.LineNumber : e.Id;
        var oldEntries = change.OldEntries.Where(e => !e.IsPassthrough).ToList();
        var newEntries = change.NewEntries.Where(e => !e.IsPassthrough).ToList();
        var oldByKey = oldEntries.ToDictionary(Key, HostsFileLineParser.FormatLine);
        var newByKey = newEntries.ToDictionary(Key, HostsFileLineParser.FormatLine);

        var diff = new List<ManagedHostsLineDiff>();
        foreach (var (key, before) in oldByKey)
        {
            if (!newByKey.TryGetValue(key, out var after))
                diff.Add(new(ManagedHostsLineDiffKind.Removed, before, null));
            else if (after != before)
                diff.Add(new(ManagedHostsLineDiffKind.Modified, before, after));
        }
        diff.AddRange(newByKey.Where(n => !oldByKey.ContainsKey(n.Key)).Select(n => new ManagedHostsLineDiff(ManagedHostsLineDiffKind.Added, null, n.Value)));

        if (diff.Count == 0 && !oldByKey.Values.SequenceEqual(newByKey.Values))
            diff.Add(new(ManagedHostsLineDiffKind.OrderOnly, null, null));
        return diff;
    }
}
