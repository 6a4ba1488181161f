/*
 * Renders a Blazor panel that lists dnsmasq config files in load order. The first file always
 * shows, and the rest sit in a collapsible section whose toggle button flips the component's
 * `_expanded` flag. The file list comes from the service status and falls back to the config set.
 * With neither available, it shows the main and managed file paths from the status instead. The
 * render tree is built by hand: `BuildRenderTree` calls the helpers in a fixed order, and each
 * helper uses its own block of sequence numbers.
 */
using System.Collections.Generic;
using System.Linq;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.Dnsmasq;

public class ConfigFileList : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute to every element, and written into raw markup strings, so that
    /// scoped CSS rules match this component's elements.
    /// </summary>
    private const string CssScope = "b-37nyhhtfwz";

    [Parameter, EditorRequired]
    public DnsmasqServiceStatus Status { get; set; } = default!;

    [Parameter]
    public DnsmasqConfigSet? ConfigSet { get; set; }

    /// <summary>
    /// Collapse state, kept per component instance. It starts false, so only the main entry shows
    /// until the user expands.
    /// </summary>
    private bool _expanded;

    private void ToggleExpanded() => _expanded = !_expanded;

    /// <summary>
    /// Sequence numbers must stay constant for each position so Blazor can diff renders. The
    /// helpers use the ranges 3–21, 29–40 and 41–58, and these must not overlap.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A non-empty status list wins. An empty or null status list falls through to the config
        // set's files, which may themselves be null.
        var files = Status.ConfigFiles?.Count > 0 ? Status.ConfigFiles : ConfigSet?.Files;
        var hasFiles = files != null && files.Count > 0;
        var mainEntry = hasFiles ? files![0] : null;
        var hasExtra = hasFiles && files!.Count > 1;
        // With no file list, the fallback view shows exactly two paths (main and managed), so the
        // button reads "Show all (2 files)".
        var numFiles = hasFiles ? files!.Count : 2;
        // The toggle appears with more than one file, or with no list but a managed path to
        // reveal. For example, three files give a toggle, while a single file gives none.
        var showToggle = hasExtra || (!hasFiles && Status.ManagedFilePath != null);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "config-file-list");
        builder.AddAttribute(2, CssScope);

        RenderHeader(builder, showToggle, numFiles);
        builder.AddMarkupContent(22, "\n    ");

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "config-file-list-content-row");
        builder.AddAttribute(25, CssScope);
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "config-file-list-list");
        builder.AddAttribute(28, CssScope);

        RenderMainList(builder, hasFiles, mainEntry);
        if (showToggle)
        {
            RenderExpandable(builder, hasFiles, files);
        }

        // Closes, in order, the list div, the content row and the outer container.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder, bool showToggle, int numFiles)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "config-file-list-header");
        builder.AddAttribute(5, CssScope);
        builder.AddMarkupContent(6, "<p class=\"config-file-list-title mb-0\" " + CssScope + ">Config files (load order)</p>");
        if (showToggle)
        {
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "config-file-list-toggle");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleExpanded));
            builder.AddAttribute(11, "aria-expanded", _expanded);
            builder.AddAttribute(12, "aria-label", _expanded ? "Show only main config" : "Show all config files");
            builder.AddAttribute(13, CssScope);

            builder.OpenElement(14, "i");
            builder.AddAttribute(15, "class", "bi " + (_expanded ? "bi-chevron-up" : "bi-chevron-down"));
            builder.AddAttribute(16, "aria-hidden", "true");
            builder.AddAttribute(17, CssScope);
            builder.CloseElement();
            builder.AddMarkupContent(18, "\n                ");

            builder.OpenElement(19, "span");
            builder.AddAttribute(20, CssScope);
            builder.AddContent(21, _expanded ? "Show less" : "Show all (" + numFiles + " files)");
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Shows `files[0]` as an item component. Without a file list, it shows the status's main
    /// config path with a check mark or "(missing)".
    /// </summary>
    private void RenderMainList(RenderTreeBuilder builder, bool hasFiles, DnsmasqConfigSetEntry? mainEntry)
    {
        builder.OpenElement(29, "ul");
        builder.AddAttribute(30, "class", "list-unstyled config-file-list-main");
        builder.AddAttribute(31, CssScope);
        if (hasFiles)
        {
            builder.OpenComponent<ConfigFileListItem>(32);
            builder.AddComponentParameter(33, "Entry", mainEntry!);
            builder.AddComponentParameter(34, "Status", Status);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(35, "li");
            builder.AddAttribute(36, CssScope);
            builder.AddMarkupContent(37, "<strong " + CssScope + ">Main config:</strong> ");
            builder.AddContent(38, Status.MainConfigPath ?? "—");
            builder.AddContent(39, " ");
            builder.AddContent(40, Status.MainConfigPathExists ? "✓" : "(missing)");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Emitted whenever the toggle exists, even when collapsed. Hiding relies on the "expanded"
    /// class in CSS, so the entries stay in the DOM. When collapsed, the class value ends with a
    /// trailing space.
    /// </summary>
    private void RenderExpandable(RenderTreeBuilder builder, bool hasFiles, IReadOnlyList<DnsmasqConfigSetEntry>? files)
    {
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "config-file-list-expandable " + (_expanded ? "expanded" : null));
        builder.AddAttribute(43, CssScope);
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "config-file-list-expandable-inner");
        builder.AddAttribute(46, CssScope);
        builder.OpenElement(47, "ul");
        builder.AddAttribute(48, "class", "list-unstyled");
        builder.AddAttribute(49, CssScope);
        if (hasFiles)
        {
            // Skips the main entry already shown above. With three files, this renders `files[1]`
            // and `files[2]`.
            foreach (var entry in files!.Skip(1))
            {
                builder.OpenComponent<ConfigFileListItem>(50);
                builder.AddComponentParameter(51, "Entry", entry);
                builder.AddComponentParameter(52, "Status", Status);
                builder.CloseComponent();
            }
        }
        else
        {
            // The fallback counterpart to the main-config line: it shows the managed path, with a
            // check mark or "(not created yet)".
            builder.OpenElement(53, "li");
            builder.AddAttribute(54, CssScope);
            builder.AddMarkupContent(55, "<strong " + CssScope + ">Managed file:</strong> ");
            builder.AddContent(56, Status.ManagedFilePath ?? "—");
            builder.AddContent(57, " ");
            builder.AddContent(58, Status.ManagedFilePathExists ? "✓" : "(not created yet)");
            builder.CloseElement();
        }
        // Closes the ul, the inner div and the expandable wrapper, matching the three opens above.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
