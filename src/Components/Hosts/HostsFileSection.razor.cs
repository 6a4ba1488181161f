/*
 * Razor code-behind for one hosts file section. It takes the file's path and entries as parameters
 * and keeps a filtered copy, without passthrough entries, for the markup to render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DnsmasqWebUI.Components.Shared;
using DnsmasqWebUI.Models.Hosts;
using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Components.Hosts;

public partial class HostsFileSection : ComponentBase
{
    [Parameter] public string Path { get; set; } = "";
    [Parameter] public IReadOnlyList<HostEntry>? Entries { get; set; }
    [Parameter] public bool IsEditable { get; set; }
    [Parameter] public bool IsFirst { get; set; }

    // Skip passthrough entries in UI list rendering.
    private IReadOnlyList<HostEntry> _visibleEntries = Array.Empty<HostEntry>();

    protected override void OnParametersSet()
    {
        // This runs on every parameter update, so the list follows the latest Entries. A null
        // Entries gives an empty list, not null.
        _visibleEntries = (Entries ?? Array.Empty<HostEntry>())
            .Where(x => !x.IsPassthrough)
            .ToList();
    }
}
