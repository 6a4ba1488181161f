/*
 * Code-behind for an address-rule editor that edits a parent-supplied model, keeps a local copy of
 * its raw-mode flag for the toggle, and writes toggles back through ModelChanged. Save and cancel
 * clicks go straight to the parent's callbacks.
 */
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.Filters;
using DnsmasqWebUI.Models.Filters;
using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Components.Filters;

public partial class FilterAddressRuleEditor : ComponentBase
{
    [Parameter] public AddressEditorModel Model { get; set; } = new();
    [Parameter] public EventCallback<AddressEditorModel> ModelChanged { get; set; }
    [Parameter] public bool IsEditing { get; set; }
    [Parameter] public string SubmitLabel { get; set; } = "Add rule";
    [Parameter] public EventCallback OnSave { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    private bool _rawToggle;

    /// <summary>
    /// Runs whenever the parent passes parameters, so the toggle is re-synced from the current
    /// Model, including a replaced one.
    /// </summary>
    protected override void OnParametersSet()
    {
        _rawToggle = Model.RawMode;
    }

    private Task OnRawToggleChanged()
    {
        // Mutates the parent's Model instance in place before raising ModelChanged, so the parent
        // sees the change even before it handles the callback.
        Model.RawMode = _rawToggle;
        return ModelChanged.InvokeAsync(Model);
    }

    private async Task SaveClick()
    {
        await OnSave.InvokeAsync();
    }

    private async Task CancelClick()
    {
        await OnCancel.InvokeAsync();
    }
}
