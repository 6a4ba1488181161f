using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.EffectiveConfig.CustomDisplays;

/// <summary>
/// Base of the custom list displays; the field's edit state comes with the context.
/// </summary>
public abstract class EffectiveConfigMultiValueDisplayBase : ComponentBase
{
    [Parameter] public EffectiveConfigMultiDisplayContext Context { get; set; } = default!;

    [Parameter] public EventCallback<IReadOnlyList<string>?> ValuesChanged { get; set; }

    protected IReadOnlyList<ValueWithSource> EffectiveItems => Context.EffectiveItems;

    protected Task NotifyValuesChanged(IReadOnlyList<string> values) => ValuesChanged.InvokeAsync(values);
}
