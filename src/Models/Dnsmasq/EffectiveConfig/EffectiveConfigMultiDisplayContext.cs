namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

/// <summary>
/// What a multi-value row shows: the row's draft, else its pending list, else the items on disk.
/// Values taken from a list get back the source of the first unused item with the same value,
/// so read-only items stay locked; new values have no source.
/// </summary>
public sealed class EffectiveConfigMultiDisplayContext
{
    public required EffectiveConfigFieldDescriptor Descriptor { get; init; }
    public required IReadOnlyList<ValueWithSource> EffectiveItems { get; init; }

    /// <summary>The managed-file source of the row, never a read-only one.</summary>
    public ConfigValueSource? RowSource { get; init; }
    public bool HasPendingOrDraft { get; init; }
    public bool IsEditMode { get; init; }
    public bool IsActiveEditor { get; init; }
    public bool ShowEditableBadge { get; init; }
    public required string FieldKey { get; init; }

    public static EffectiveConfigMultiDisplayContext From(
        EffectiveConfigFieldDescriptor descriptor,
        IReadOnlyList<ValueWithSource>? items,
        IReadOnlyList<string>? pendingValues,
        bool hasPendingChange,
        IReadOnlyList<string>? draftValues,
        bool isEditMode,
        bool isActive,
        string fieldKey)
    {
        items ??= [];
        var values = draftValues ?? pendingValues;
        IReadOnlyList<ValueWithSource> effective = items;
        if (values is not null)
        {
            var unused = items.ToList();
            effective = values.Select(v =>
            {
                var match = unused.FirstOrDefault(i => i.Value == v);
                if (match is not null)
                    unused.Remove(match);
                return new ValueWithSource(v, match?.Source);
            }).ToList();
        }
        return new EffectiveConfigMultiDisplayContext
        {
            Descriptor = descriptor,
            EffectiveItems = effective,
            RowSource = items.Select(i => i.Source).FirstOrDefault(s => s is { IsReadOnly: false }),
            HasPendingOrDraft = hasPendingChange || draftValues is not null,
            IsEditMode = isEditMode,
            IsActiveEditor = isEditMode && isActive && !descriptor.IsCapabilityDisabled,
            // The row badge also shows "disabled", with its reason, when the feature is missing.
            ShowEditableBadge = true,
            FieldKey = fieldKey
        };
    }
}
