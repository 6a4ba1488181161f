using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.EffectiveConfig.CustomDisplays;

/// <summary>
/// Base of the typed single-value displays. While editing, the value just chosen is kept here,
/// so a control shows it before the row commits; otherwise the pending value, else the value on
/// disk, is shown.
/// </summary>
public abstract class EffectiveConfigValueDisplayBase : ComponentBase
{
    private bool _hasDraft;
    private object? _draft;

    [Parameter] public EffectiveConfigFieldDescriptor Descriptor { get; set; } = default!;

    /// <summary>Reports each change to the field display, which commits it.</summary>
    [Parameter] public EventCallback<object?> ValueChanged { get; set; }

    [CascadingParameter] public bool IsActiveEditor { get; set; }

    /// <summary>The field's blur handler, cascaded only while the field is edited.</summary>
    [CascadingParameter] public EventCallback<FocusEventArgs> CommitRequested { get; set; }

    [CascadingParameter] public IEffectiveConfigEditSession? Session { get; set; }

    protected object? GetEffectiveDisplayValue()
    {
        if (IsActiveEditor && _hasDraft)
            return _draft;
        var pending = Session?.Draft.PendingChanges.OfType<PendingOptionChange>().FirstOrDefault(c =>
            string.Equals(c.SectionId, Descriptor.SectionId, StringComparison.OrdinalIgnoreCase)
            && string.Equals(c.OptionName, Descriptor.OptionName, StringComparison.OrdinalIgnoreCase));
        return pending is not null ? pending.NewValue : Descriptor.GetValue();
    }

    protected Task NotifyValueChanged(object? value)
    {
        _draft = value;
        _hasDraft = true;
        return ValueChanged.InvokeAsync(value);
    }

    protected Task OnCommitRequested(FocusEventArgs e) => CommitRequested.InvokeAsync(e);
}
