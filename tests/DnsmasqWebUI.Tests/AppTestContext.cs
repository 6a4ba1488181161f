using DnsmasqWebUI.Models.Config;
using Microsoft.Extensions.DependencyInjection;

// The page tests start dnsmasq and shell commands; run one class at a time so a busy machine
// does not let a page's load overtake the test's clicks.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DnsmasqWebUI.Tests;

/// <summary>
/// A bunit context with the services registered as Program registers them.
/// </summary>
public abstract class AppTestContext : BunitContext
{
    protected AppTestContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        Services.AddApplicationServices();
        Services.AddHttpClient();
        Services.Configure<ApplicationOptions>(o => Configure(o));
    }

    /// <summary>
    /// Finds elements and fires an event in one turn of the renderer, so a render started by the
    /// page's own async work cannot slip in between and hand the event to another element.
    /// </summary>
    protected static void Act<T>(IRenderedComponent<T> page, Action action) where T : Microsoft.AspNetCore.Components.IComponent =>
        page.InvokeAsync(action).GetAwaiter().GetResult();

    /// <summary>Settings of the test; by default only a title.</summary>
    protected virtual void Configure(ApplicationOptions options) => options.Title = "Test UI";
}
