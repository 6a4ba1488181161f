/*
 * Edits an option that may be off, on without a value, or on with a value, held as null, an empty
 * string, or the trimmed text. Each change is stored locally and reported through
 * NotifyValueChanged.
 */
using Microsoft.AspNetCore.Components;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;

namespace DnsmasqWebUI.Components.EffectiveConfig.CustomDisplays
{
    /// <summary>
    /// Reusable display for options that can be true/false and optionally take a value.
    /// </summary>
    public partial class KeyOnlyOrValueDisplay : EffectiveConfigValueDisplayBase
    {
        private string? _editorValue;
        private bool _wasActiveEditor;

        protected override void OnParametersSet()
        {
            var raw = GetEffectiveDisplayValue() as string;
            // Outside edit mode the local value tracks the effective value; entering edit mode
            // seeds it once, so later parameter passes don't overwrite unsaved input.
            if (!IsActiveEditor)
                _editorValue = raw;
            else if (!_wasActiveEditor)
                _editorValue = raw;
            _wasActiveEditor = IsActiveEditor;
        }

        private async Task OnCheckedChange(ChangeEventArgs e)
        {
            var enabled = e.Value switch
            {
                bool b => b,
                string s when bool.TryParse(s, out var parsed) => parsed,
                _ => false
            };
            _editorValue = enabled ? "" : null;
            await NotifyValueChanged(_editorValue);
        }

        private async Task OnValueInput(ChangeEventArgs e)
        {
            var trimmed = e.Value?.ToString()?.Trim();
            // Whitespace-only input such as "  " trims to "", so clearing the box keeps the option
            // on rather than turning it off.
            _editorValue = string.IsNullOrEmpty(trimmed) ? "" : trimmed;
            await NotifyValueChanged(_editorValue);
        }
    }
}
