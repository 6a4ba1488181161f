using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using DnsmasqWebUI.Components;
using DnsmasqWebUI.Components.Context;
using DnsmasqWebUI.Components.Dialogs;
using DnsmasqWebUI.Components.Layout;

namespace DnsmasqWebUI.Components;

/// <summary>
/// Shared Razor imports for the application's components.
/// These declarations give components access to routing primitives, form components,
/// JS interop, and other framework-provided abstractions without needing repeated
/// directives in individual `.razor` files.
/// </summary>
public class _Imports
{
    /// <summary>
    /// The body is empty: the class only carries the using directives shared by the component
    /// files, and calling Execute does nothing.
    /// </summary>
    protected void Execute()
    {
    }
}
