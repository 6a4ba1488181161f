using DnsmasqWebUI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Reflection;

namespace DnsmasqWebUI.Components;

/// <summary>
/// Root Blazor component responsible for rendering the application's base HTML structure.
///
/// This component defines the canonical shell of the application, including document metadata,
/// stylesheet references, favicon assets, and the Blazor framework bootstrapping script.
/// It serves as the outer wrapper for the interactive UI.
///
/// Responsibilities include:
/// - Establishing the HTML document structure and language metadata
/// - Injecting global CSS, icon libraries, and cache-busted asset references
/// - Hosting the HeadOutlet through which each page sets the title used in the browser tab
/// - Hosting the <see cref="Routes"/> component responsible for client-side routing
/// - Loading Blazor's runtime script that enables interactive server rendering
///
/// Cache busting is achieved by appending a version query parameter to static asset URLs.
/// The value is taken from the assembly's informational version and remains stable
/// for the lifetime of the app instance.
/// </summary>
public class App : ComponentBase
{
    /// <summary>
    /// Computed once per app instance to ensure stable asset URLs.
    /// </summary>
    private static readonly string _cacheBust =
        typeof(App).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
        ?? "0";

    /// <summary>
    /// Renders the document shell: head metadata, assets, title, and the routed body.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<!DOCTYPE html>\n");
        builder.OpenElement(1, "html");
        builder.AddAttribute(2, "lang", "en");

        builder.OpenElement(3, "head");
        // The base href of "/" makes the relative asset paths below resolve from the site root on
        // every route, not from the current page's path.
        builder.AddMarkupContent(4,
            "<meta charset=\"utf-8\">\n    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">\n    <base href=\"/\">\n    ");

        // Each helper call claims a block of sequence numbers: stylesheets use sequence to
        // sequence+2, and icons use up to sequence+4. The gaps between starting numbers keep these
        // blocks from overlapping, so every sequence stays fixed and unique for diffing.
        AddStylesheet(builder, 5, "lib/bootstrap/dist/css/bootstrap.min.css");
        builder.AddMarkupContent(10, "\n    ");
        AddStylesheet(builder, 11, "lib/bootstrap-icons/bootstrap-icons.min.css");
        builder.AddMarkupContent(16, "\n    ");
        AddStylesheet(builder, 17, "app.css");
        builder.AddMarkupContent(22, "\n    ");
        AddStylesheet(builder, 23, "DnsmasqWebUI.styles.css");
        builder.AddMarkupContent(28, "\n    ");

        AddIconLink(builder, 30, "icon", "image/png", "16x16", "favicon-16.png");
        builder.AddMarkupContent(36, "\n    ");
        AddIconLink(builder, 40, "icon", "image/png", "32x32", "favicon-32.png");
        builder.AddMarkupContent(46, "\n    ");
        AddIconLink(builder, 50, "icon", "image/png", "48x48", "favicon-48.png");
        builder.AddMarkupContent(56, "\n    ");
        AddIconLink(builder, 60, "icon", "image/png", "192x192", "favicon-192.png");
        builder.AddMarkupContent(66, "\n    ");
        AddIconLink(builder, 70, "icon", "image/png", "512x512", "favicon-512.png");
        builder.AddMarkupContent(76, "\n    ");
        AddIconLink(builder, 80, "apple-touch-icon", null, "180x180", "apple-touch-icon.png");
        builder.AddMarkupContent(86, "\n    ");

        // HeadOutlet renders head content contributed by routed pages, so it has to stay inside
        // the head element. It runs interactively like the pages, so each page's title reaches
        // the head after every in-app navigation; every page sets one.
        builder.OpenComponent<HeadOutlet>(93);
        builder.AddComponentRenderMode(RenderMode.InteractiveServer);
        builder.CloseComponent();
        builder.AddMarkupContent(92, "\n    ");
        builder.CloseElement();

        builder.AddMarkupContent(94, "\n\n");

        builder.OpenElement(95, "body");
        // Only Routes and its subtree run interactively on the server; this outer shell is
        // rendered statically.
        builder.OpenComponent<Routes>(96);
        builder.AddComponentRenderMode(RenderMode.InteractiveServer);
        builder.CloseComponent();
        // blazor.web.js starts the interactive server connection that the Routes component above
        // depends on.
        builder.AddMarkupContent(97,
            "\n    <script src=\"js/copy-to-clipboard.js\"></script>\n    <script src=\"lib/bootstrap/dist/js/bootstrap.bundle.min.js\"></script>\n    <script src=\"_framework/blazor.web.js\"></script>");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Adds a cache-busted stylesheet link.
    /// </summary>
    private static void AddStylesheet(RenderTreeBuilder builder, int sequence, string href)
    {
        builder.OpenElement(sequence, "link");
        builder.AddAttribute(sequence + 1, "rel", "stylesheet");
        // An informational version of 1.4.0 yields app.css?v=1.4.0. A new version changes every
        // asset URL, so browsers fetch fresh files, and a missing attribute falls back to v=0.
        builder.AddAttribute(sequence + 2, "href", href + "?v=" + _cacheBust);
        builder.CloseElement();
    }

    /// <summary>
    /// Adds a cache-busted icon link; the type attribute is emitted only when given.
    /// </summary>
    private static void AddIconLink(RenderTreeBuilder builder, int sequence, string rel, string? type, string sizes, string href)
    {
        builder.OpenElement(sequence, "link");
        builder.AddAttribute(sequence + 1, "rel", rel);
        // When type is omitted, sequence+2 stays unused instead of shifting later attributes, so
        // sizes and href keep the same sequence numbers either way.
        if (type != null)
        {
            builder.AddAttribute(sequence + 2, "type", type);
        }
        builder.AddAttribute(sequence + 3, "sizes", sizes);
        builder.AddAttribute(sequence + 4, "href", href + "?v=" + _cacheBust);
        builder.CloseElement();
    }
}
