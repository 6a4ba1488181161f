using DnsmasqWebUI.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using System.Reflection;

namespace DnsmasqWebUI.Components;

/// <summary>
/// Primary client-side routing component for the application.
///
/// This component defines how incoming URLs are translated into Blazor component renders
/// within the active rendering context. It is responsible for discovering routable components
/// at runtime and ensuring the correct view is displayed based on the current navigation state.
///
/// The component performs the following responsibilities:
/// - Scans the application assembly for all components decorated with <see cref="RouteAttribute"/>
/// - Matches incoming requests against registered routes using Blazor's routing engine
/// - Renders the selected route inside the designated layout (<see cref="MainLayout"/>)
/// - Moves focus to the page's first <c>h1</c> on route changes for accessibility
///
/// Intended usage:
/// - Declared within the <c>&lt;body&gt;</c> of the root shell (<see cref="App"/>)
///
/// Design notes:
/// - Relies on assembly reflection to automatically include new pages without manual registration
/// - Ensures consistent layout application across all routes
/// </summary>
public class Routes : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        // Only components with a route attribute in this assembly become pages.
        builder.AddComponentParameter(1, nameof(Router.AppAssembly), typeof(Program).Assembly);
        // Runs for every URL that matches a route, receiving the matched route data.
        builder.AddComponentParameter(2, nameof(Router.Found), (RenderFragment<RouteData>)(routeData => found =>
        {
            found.OpenComponent<RouteView>(3);
            found.AddComponentParameter(4, nameof(RouteView.RouteData), routeData);
            // Applies MainLayout to any page that declares no layout of its own.
            found.AddComponentParameter(5, nameof(RouteView.DefaultLayout), typeof(MainLayout));
            found.CloseComponent();
            found.AddMarkupContent(6, "\n        ");
            found.OpenComponent<FocusOnNavigate>(7);
            found.AddComponentParameter(8, nameof(FocusOnNavigate.RouteData), routeData);
            // After each navigation, focus moves to the first h1 the page renders; a page without
            // one gets no focus change.
            found.AddComponentParameter(9, nameof(FocusOnNavigate.Selector), "h1");
            found.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
