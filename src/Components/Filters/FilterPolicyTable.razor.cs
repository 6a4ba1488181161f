/*
 * Parameters for a table of resolver policy rows, each edit or remove action raising a callback
 * with the chosen row. Defaults give an empty list plus caption, aria label and empty-state text,
 * with actions shown.
 */
using DnsmasqWebUI.Models.Filters;
using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Components.Filters;

public partial class FilterPolicyTable : ComponentBase
{
    [Parameter] public IReadOnlyList<FilterPolicyRow> Items { get; set; } = [];
    [Parameter] public EventCallback<FilterPolicyRow> OnEdit { get; set; }
    [Parameter] public EventCallback<FilterPolicyRow> OnRemove { get; set; }
    [Parameter] public string EmptyText { get; set; } = "No rules.";
    [Parameter] public string Caption { get; set; } = "Resolver policy rules";
    [Parameter] public string AriaLabel { get; set; } = "Resolver policy rules";
    [Parameter] public bool ShowActions { get; set; } = true;
}
