using DnsmasqWebUI.Models.Config;
using Microsoft.Extensions.DependencyInjection;

namespace DnsmasqWebUI.Tests;

/// <summary>
/// A bunit context with the services registered as Program registers them.
/// </summary>
public abstract class AppTestContext : BunitContext
{
    protected AppTestContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddApplicationServices();
        Services.AddHttpClient();
        Services.Configure<ApplicationOptions>(o => Configure(o));
    }

    /// <summary>Settings of the test; by default only a title.</summary>
    protected virtual void Configure(ApplicationOptions options) => options.Title = "Test UI";
}
