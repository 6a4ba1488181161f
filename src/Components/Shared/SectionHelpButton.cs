/*
 * Renders a small question-mark button that shows HelpText as an info notification through the
 * injected service when clicked. The same text also serves as the button's tooltip and accessible
 * name.
 */
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.Shared;

/// <summary>
/// Small info control that opens a notification with section help text.
/// </summary>
public class SectionHelpButton : ComponentBase
{
    [Parameter, EditorRequired] public string HelpText { get; set; } = "";

    [Inject] private INotificationService NotificationService { get; set; } = default!;

    private void OnClick()
    {
        // The notification service is supplied by dependency injection, so the component only
        // works where INotificationService is registered.
        NotificationService.ShowInfo(HelpText);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "btn btn-link btn-sm text-muted p-0 ms-1 align-middle border-0");
        builder.AddAttribute(3, "title", HelpText);
        builder.AddAttribute(4, "aria-label", HelpText);
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        // Stopping propagation keeps the help click from also triggering click handlers on
        // enclosing elements.
        builder.AddEventStopPropagationAttribute(6, "onclick", true);
        builder.AddMarkupContent(7, "<i class=\"bi bi-question-circle\" aria-hidden=\"true\"></i>");
        builder.CloseElement();
    }
}
