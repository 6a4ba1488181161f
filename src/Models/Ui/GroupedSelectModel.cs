using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Models.Ui;

/// <summary>
/// What a grouped select shows when open: an optional "all" option above the sections.
/// </summary>
public record GroupedSelectModel<TValue>(GroupedSelectOption<TValue>? AllOption, IReadOnlyList<GroupedSelectSection<TValue>> Sections);

/// <summary>
/// A group of options; Kind becomes the CSS modifier of the group and Order sorts the groups.
/// </summary>
public record GroupedSelectSection<TValue>(int Order, string? Kind, string Label, IReadOnlyList<GroupedSelectOption<TValue>> Options);

/// <summary>
/// One choice. Title is the tooltip (the label when null); a null Count shows no count.
/// </summary>
public record GroupedSelectOption<TValue>(TValue Value, string Label, string? Title = null, int? Count = null);

/// <summary>
/// Handed to an option template: the option, whether it is the current value, and the callback
/// that selects it.
/// </summary>
public record GroupedSelectOptionSelectContext<TValue>(GroupedSelectOption<TValue> Option, bool IsSelected, EventCallback OnSelect);

/// <summary>
/// Handed to the "all" option template, like <see cref="GroupedSelectOptionSelectContext{TValue}"/>.
/// </summary>
public record GroupedSelectAllOptionContext<TValue>(GroupedSelectOption<TValue> Option, bool IsSelected, EventCallback OnSelect);

/// <summary>
/// The structured text of the closed trigger; AccessibleFullText is its tooltip and label.
/// </summary>
public record GroupedSelectTriggerSummary(
    GroupedSelectTriggerSummaryKind Kind,
    string? CategoryPrefix,
    string PrimaryLabel,
    string? SecondaryMeta,
    string AccessibleFullText);
