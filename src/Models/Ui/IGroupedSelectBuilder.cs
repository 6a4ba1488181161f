/*
 * Generic interfaces: one builds a grouped select model with summary text and aria labels; the
 * other maps a selected value to a trigger summary.
 */
namespace DnsmasqWebUI.Models.Ui;

public interface IGroupedSelectBuilder<TValue>
{
    GroupedSelectModel<TValue> Build();

    string GetSummaryText(TValue selectedValue);

    string TriggerTitle { get; }

    string TriggerAriaLabel { get; }

    string MenuAriaLabel { get; }
}

public interface IGroupedSelectTriggerSummary<TValue>
{
    GroupedSelectTriggerSummary GetTriggerSummary(TValue selectedValue);
}
