/*
 * Renders one config-set path as a list item: a badge naming it managed or giving its lowercased
 * source, the path text, then a check mark or a missing note when its existence is known.
 */
using DnsmasqWebUI.Components.Shared;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DnsmasqWebUI.Components.Dnsmasq;

/// <summary>One config-set membership path with status badges.</summary>
public class ConfigFileListItem : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public DnsmasqConfigSetEntry Entry { get; set; } = default!;

    [Parameter]
    [EditorRequired]
    public DnsmasqServiceStatus Status { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");

        if (Entry.IsManaged)
        {
            builder.OpenComponent<StatusBadge>(1);
            builder.AddComponentParameter(2, "Kind", StatusBadgeKind.Managed);
            builder.AddComponentParameter(3, "Text", "managed");
            builder.AddComponentParameter(4, "Class", "me-1");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<StatusBadge>(5);
            builder.AddComponentParameter(6, "Kind", StatusBadgeKind.SourceMain);
            builder.AddComponentParameter(7, "Text", Entry.Source.ToString().ToLowerInvariant());
            builder.AddComponentParameter(8, "Class", "me-1");
            builder.CloseComponent();
        }

        builder.AddContent(9, Entry.Path);

        // Existence is known only for the main config path, compared ordinally, and for managed
        // entries. The main check comes first, so a managed entry at the main path reports
        // MainConfigPathExists. Any other entry gets null and no marker.
        var isMain = string.Equals(Entry.Path, Status.MainConfigPath, StringComparison.Ordinal);
        var isManaged = Entry.IsManaged;
        bool? exists = isMain
            ? Status.MainConfigPathExists
            : isManaged ? Status.ManagedFilePathExists : null;

        if (exists == true)
        {
            builder.AddMarkupContent(10, " ✓");
        }

        if (exists == false)
        {
            // A managed file that does not exist yet shows as not created yet; any other file
            // known to be absent shows as missing.
            builder.AddContent(11, isManaged ? "(not created yet)" : "(missing)");
        }

        builder.CloseElement();
    }
}
