/*
 * Lets the structured pages read and change options through the connection's shared session. Reads
 * return the session's pending change for the option when there is one, and otherwise the
 * descriptor built from the given status. Writes first enter edit mode, then commit with the
 * on-disk value as the old value, so setting an option back to its disk value removes its pending
 * change. A null status yields no descriptor, so baselines come out empty or null and no list item
 * is validated.
 */
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Editing;

/// <summary>
/// Edits options of the connection's shared draft for the structured pages. The value on disk
/// is the baseline of every change, as in the section's own fields.
/// </summary>
public sealed class EffectiveConfigPageEditor(IEffectiveConfigEditSession session, IEffectiveConfigDescriptorProvider descriptors)
    : IEffectiveConfigPageEditor, IApplicationScopedService
{
    /// <summary>
    /// Checking first avoids an Update, and its Changed event, when edit mode is already on.
    /// </summary>
    public void EnsureEditMode()
    {
        if (!session.Ui.IsEditMode)
            session.Ui.EnterEditMode();
    }

    public EffectiveConfigFieldRef Field(string sectionId, string optionName) => new(sectionId, optionName);

    public void ClearFieldIssues(EffectiveConfigFieldRef field) => session.Draft.SetFieldIssues(field.SectionId, field.OptionName, []);

    /// <summary>
    /// A pending change whose NewValue is not a string list reads as an empty list.
    /// </summary>
    public IReadOnlyList<string> GetEffectiveMultiValues(DnsmasqServiceStatus? status, EffectiveConfigFieldRef field) =>
        Pending(field) is { } pending
            ? (pending.NewValue as IEnumerable<string>)?.ToList() ?? []
            : BaselineItems(status, field);

    public object? GetEffectiveValue(DnsmasqServiceStatus? status, EffectiveConfigFieldRef field) =>
        Pending(field) is { } pending ? pending.NewValue : Descriptor(status, field)?.GetValue();

    /// <summary>
    /// Records the whole list as the option's change, with an issue for each item its validator
    /// refuses (shown by the save modal, blocking the save).
    /// </summary>
    public void ReplaceMultiValues(DnsmasqServiceStatus? status, EffectiveConfigFieldRef field, IReadOnlyList<string> values)
    {
        EnsureEditMode();
        // A null status or a single-value descriptor leaves this null, so no item gets an issue.
        var descriptor = Descriptor(status, field) as EffectiveMultiValueConfigFieldDescriptor;
        var list = values.ToList();
        // Each item is checked against the whole list, and each refused item becomes its own Error
        // issue, e.g. "server=x: message".
        var issues = list
            .Select(v => descriptor?.Validator?.ValidateItem(v, list) is { } error
                ? new FieldIssue(field.SectionId, field.OptionName, FieldIssueSeverity.Error, $"{field.OptionName}={v}: {error}")
                : null)
            .OfType<FieldIssue>()
            .ToList();
        // The issues replace the earlier ones, so the issues of items no longer in the list go
        // away.
        session.Draft.SetFieldIssues(field.SectionId, field.OptionName, issues);
        // The old value is the disk list, not an earlier pending list, and no source file is given
        // for list changes.
        session.Draft.TrackCommit(new EffectiveConfigEditCommittedArgs(field.SectionId, field.OptionName, BaselineItems(status, field), list, null));
    }

    public void SetSingleValue(DnsmasqServiceStatus? status, EffectiveConfigFieldRef field, object? value)
    {
        EnsureEditMode();
        var descriptor = Descriptor(status, field);
        // Old value and source file come from the descriptor, and both are null when there is
        // none.
        session.Draft.TrackCommit(new EffectiveConfigEditCommittedArgs(
            field.SectionId, field.OptionName, descriptor?.GetValue(), value, descriptor?.GetSource()?.FilePath));
    }

    /// <summary>
    /// Builds the key in the same "{sectionId}:{optionName}" form as ActiveFieldKey.
    /// </summary>
    public void Activate(EffectiveConfigFieldRef field) => session.Ui.ActivateField($"{field.SectionId}:{field.OptionName}");

    /// <summary>
    /// Matches ignoring case, like the session's own lookup.
    /// </summary>
    private PendingOptionChange? Pending(EffectiveConfigFieldRef field) =>
        session.Draft.PendingChanges.OfType<PendingOptionChange>().FirstOrDefault(c =>
            string.Equals(c.SectionId, field.SectionId, StringComparison.OrdinalIgnoreCase)
            && string.Equals(c.OptionName, field.OptionName, StringComparison.OrdinalIgnoreCase));

    private EffectiveConfigFieldDescriptor? Descriptor(DnsmasqServiceStatus? status, EffectiveConfigFieldRef field) =>
        status is null ? null : descriptors.Get(status, field.SectionId, field.OptionName);

    /// <summary>
    /// The disk items' values in descriptor order, or an empty list when there is no descriptor.
    /// </summary>
    private List<string> BaselineItems(DnsmasqServiceStatus? status, EffectiveConfigFieldRef field) =>
        Descriptor(status, field)?.GetItems()?.Select(i => i.Value).ToList() ?? [];
}
