/*
 * Renders an option label that sends help requests to the cascaded UI context. A click sends the
 * help key, label and anchor. Leaving the label sends a mouse-leave request for the same anchor.
 * With no cascaded context, both handlers do nothing.
 */
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public partial class OptionHelpLabel : ComponentBase
{
    [Parameter]
    public string HelpKey { get; set; } = null!;

    /// <summary>When set, replaces the default <c>ec-field-label</c> classes on the label element.</summary>
    [Parameter]
    public string? CssClass { get; set; }

    /// <summary>
    /// A caller-supplied CssClass is used as given, even when it is empty. Otherwise a label with a
    /// help key also gets the help class.
    /// </summary>
    private string EffectiveCssClass =>
        CssClass ?? (string.IsNullOrEmpty(HelpKey) ? "ec-field-label" : "ec-field-label ec-field-label-help");

    [Parameter]
    public string Title { get; set; } = null!;

    [Parameter]
    public string AnchorId { get; set; } = string.Empty;

    [Parameter]
    public string OptionLabel { get; set; } = string.Empty;

    [CascadingParameter] public EffectiveConfigUiContext? Ui { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    private Task OnClick()
    {
        // With no help key there is no help to show, so the click is ignored.
        if (Ui is null || string.IsNullOrEmpty(HelpKey))
        {
            return Task.CompletedTask;
        }

        return Ui.RequestOptionHelpAsync(new ConfigOptionHelpRequestEventArgs
        {
            HelpKey = HelpKey,
            OptionLabel = OptionLabel,
            AnchorId = AnchorId
        });
    }

    private Task OnMouseLeave()
    {
        if (Ui is null)
        {
            return Task.CompletedTask;
        }

        // This request carries no help key; the IsLabelMouseLeave flag marks it as a leave request
        // for this anchor.
        return Ui.RequestOptionHelpAsync(new ConfigOptionHelpRequestEventArgs
        {
            AnchorId = AnchorId,
            IsLabelMouseLeave = true
        });
    }
}
