/*
 * Three summary states for a grouped select's trigger, including an unknown source.
 */
namespace DnsmasqWebUI.Models.Ui;

public enum GroupedSelectTriggerSummaryKind
{
    AllSources,
    SingleSource,
    UnknownSource
}
