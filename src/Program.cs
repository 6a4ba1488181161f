/*
 * Sets up the Blazor server app: it binds ApplicationOptions, registers the app services and HTTP
 * clients, loads the dnsmasq option help, then maps the components and the option-help endpoint.
 * The named "DnsmasqWebUI.Api" client is configured when a client is created, so OwnBaseAddress
 * reads the server's listening address then and not while services are registered. The endpoint
 * writes the argument straight after the option when it starts with '[' (an argument "[x]" gives
 * "--opt[x]"), and with '=' otherwise ("x" gives "--opt=x"). It HTML-encodes the option, argument
 * and description, and answers 404 for an option the help does not know.
 */
using System.Net;
using DnsmasqWebUI.Components;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Shell.Abstractions;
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
// Needs the built service provider for the shell runner and the options, and is awaited before
// Run, so the help is loaded before any request reaches the option-help endpoint.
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
    // With no address feature, or no address yet, this falls back to localhost on port 5000.
    var address = sp.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault()
        ?? "http://localhost:5000";
    var uri = new UriBuilder(address.Replace("://+", "://localhost").Replace("://*", "://localhost"));
    if (uri.Host is "0.0.0.0" or "[::]")
        uri.Host = "localhost";
    // With the path at "/", a relative request such as "option-help/x.html" resolves from the site
    // root.
    uri.Path = "/";
    return uri.Uri;
}
