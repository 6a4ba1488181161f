using System.Net;
using DnsmasqWebUI.Components;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.Logs;
using DnsmasqWebUI.Infrastructure.Shell.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Config;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Options;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.Configure<ApplicationOptions>(builder.Configuration.GetSection(ApplicationOptions.SectionName));
builder.Services.AddApplicationServices();
builder.Services.AddHttpClient();
// The option help modal fetches option-help/{option}.html from this app itself.
builder.Services.AddHttpClient("DnsmasqWebUI.Api", (sp, client) => client.BaseAddress = OwnBaseAddress(sp));

var app = builder.Build();
await DnsmasqOptionHelp.LoadAsync(
    app.Services.GetRequiredService<IShellCommandRunner>(),
    app.Services.GetRequiredService<IOptions<ApplicationOptions>>().Value.DnsmasqPath);

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
// The option help popover: the argument form and description from dnsmasq --help.
app.MapGet("option-help/{option}.html", (string option) => DnsmasqOptionHelp.Find(option) is { } help
    ? Results.Content(
        $"<p><code>--{WebUtility.HtmlEncode(option)}{(help.Argument is null ? "" : (help.Argument.StartsWith('[') ? "" : "=") + WebUtility.HtmlEncode(help.Argument))}</code></p>"
        + $"<p>{WebUtility.HtmlEncode(help.Description)}</p>", "text/html")
    : Results.NotFound());

app.Run();

/// <summary>
/// The first address the server listens on, with a wildcard host mapped to loopback.
/// </summary>
static Uri OwnBaseAddress(IServiceProvider sp)
{
    var address = sp.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault()
        ?? "http://localhost:5000";
    var uri = new UriBuilder(address.Replace("://+", "://localhost").Replace("://*", "://localhost"));
    if (uri.Host is "0.0.0.0" or "[::]")
        uri.Host = "localhost";
    uri.Path = "/";
    return uri.Uri;
}

/// <summary>
/// Registers the app's classes by the marker interface each carries (see
/// Infrastructure/Services/Registration/Abstractions).
/// </summary>
public static class ApplicationServiceRegistration
{
    public static IServiceCollection AddApplicationServices(this IServiceCollection services)
    {
        var markers = new[] { typeof(IApplicationSingleton), typeof(IApplicationScopedService), typeof(IApplicationMultiSingleton) };
        foreach (var impl in typeof(Program).Assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false }))
        {
            var interfaces = impl.GetInterfaces();
            ServiceLifetime? lifetime = interfaces.Contains(typeof(IApplicationScopedService)) ? ServiceLifetime.Scoped
                : interfaces.Contains(typeof(IApplicationSingleton)) || interfaces.Contains(typeof(IApplicationMultiSingleton)) ? ServiceLifetime.Singleton
                : null;
            if (lifetime is null)
                continue;
            // One instance of the class stands behind each of its application interfaces.
            services.Add(new ServiceDescriptor(impl, impl, lifetime.Value));
            foreach (var service in interfaces.Where(i => i.Namespace?.StartsWith("DnsmasqWebUI.") == true && !markers.Contains(i)))
                services.Add(new ServiceDescriptor(service, sp => sp.GetRequiredService(impl), lifetime.Value));
        }
        // The app logs section shows what the app logs.
        services.AddSingleton<ILoggerProvider, AppLogsLoggerProvider>();
        return services;
    }
}
