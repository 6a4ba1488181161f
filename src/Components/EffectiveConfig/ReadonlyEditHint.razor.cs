/*
 * For an option whose value comes from a read-only source, shows a hint on editing that source
 * file, plus copyable text to remove the line and to override the value in the managed file.
 * OnParametersSet generates the remove command and the override line each time parameters are set
 * and caches them in two fields that BuildRenderTree reads. Nothing renders unless Source is
 * read-only, and each copyable block appears only when its cached string is non-empty.
 */
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Readonly;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public class ReadonlyEditHint : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // A null Source counts as not read-only, so the component then renders nothing at all.
        if (Source?.IsReadOnly == true)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ec-readonly-hint small text-muted mt-1");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "d-block");
            builder.AddContent(4, ReadonlyConfigCommandGenerator.GetEditFileHint(Source));
            builder.CloseElement();

            // An empty remove command from the generator hides only the copy block; the edit-file
            // hint above still shows.
            if (!string.IsNullOrEmpty(_removeCommand))
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "mt-1");
                builder.OpenComponent<CopyableCodeLine>(7);
                builder.AddComponentParameter(8, "Text", _removeCommand);
                builder.AddComponentParameter(9, "CssClass", "small");
                builder.AddComponentParameter(10, "CodeCssClass", "small text-break");
                builder.AddComponentParameter(11, "CopyTitle", "Copy command");
                builder.CloseComponent();
                builder.CloseElement();
            }

            // The override hint text and its copyable line appear together, gated only on the
            // cached line; the hint text itself is produced at render time from the same three
            // inputs.
            if (!string.IsNullOrEmpty(_overrideLine))
            {
                builder.OpenElement(12, "span");
                builder.AddAttribute(13, "class", "d-block mt-1");
                builder.AddContent(14, ReadonlyConfigCommandGenerator.GetOverrideHint(OptionName, Value, ManagedFilePath));
                builder.CloseElement();
                builder.AddMarkupContent(15, "\n            ");
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "mt-1");
                builder.OpenComponent<CopyableCodeLine>(18);
                builder.AddComponentParameter(19, "Text", _overrideLine);
                builder.AddComponentParameter(20, "CodeCssClass", "small");
                builder.AddComponentParameter(21, "CopyTitle", "Copy line");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }

    [Parameter]
    public ConfigValueSource? Source { get; set; }

    [Parameter]
    public string OptionName { get; set; } = "";

    [Parameter]
    public object? Value { get; set; }

    [Parameter]
    public string? ManagedFilePath { get; set; }

    private string _removeCommand = "";
    private string _overrideLine = "";

    /// <summary>
    /// Clearing both strings whenever Source is not read-only keeps commands generated for an
    /// earlier read-only source from surviving in the cache.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Source?.IsReadOnly == true)
        {
            _removeCommand = ReadonlyConfigCommandGenerator.GetRemoveLineCommand(Source, OptionName);
            _overrideLine = ReadonlyConfigCommandGenerator.GetOverrideLine(OptionName, Value, ManagedFilePath);
        }
        else
        {
            _removeCommand = "";
            _overrideLine = "";
        }
    }
}
