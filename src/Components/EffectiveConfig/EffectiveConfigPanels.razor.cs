/*
 * Renders the collapsible section panels for an effective-config view. EffectiveConfigViews
 * supplies the sections for the current Context. The injected provider then groups field
 * descriptors by section id, but only when Status is set. The descriptors are filtered by
 * SearchTerm, and one EffectiveConfigSectionPanel is emitted for each section that still has
 * descriptors. The open or closed state belongs to the parent: this component reads OpenSectionIds
 * and forwards header clicks through OnSectionToggle, but never changes the set.
 */
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public class EffectiveConfigPanels : ComponentBase
{
    [Parameter] public DnsmasqServiceStatus? Status { get; set; }
    [Parameter] public EffectiveConfigContext Context { get; set; }
    [Parameter] public HashSet<string> OpenSectionIds { get; set; } = new();
    [Parameter] public EventCallback<string> OnSectionToggle { get; set; }
    [Parameter] public bool IsEditMode { get; set; }
    [Parameter] public string? ActiveFieldKey { get; set; }
    [Parameter] public string SearchTerm { get; set; } = "";
    [Inject] private IEffectiveConfigDescriptorProvider DescriptorProvider { get; set; } = null!;

    private bool IsSectionOpen(string id) => OpenSectionIds.Contains(id);

    /// <summary>
    /// An empty term matches every descriptor. Otherwise the term is matched, ignoring case,
    /// against the option name joined with its tooltip text, so a term found only in the tooltip
    /// still matches.
    /// </summary>
    private static bool DescriptorMatchesSearch(EffectiveConfigFieldDescriptor d, string term)
    {
        if (string.IsNullOrEmpty(term))
        {
            return true;
        }

        string searchable = (d.OptionName + " " + DnsmasqOptionTooltips.Get(d.OptionName)).Trim();
        return searchable.Contains(term, StringComparison.OrdinalIgnoreCase);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ec-sections small");
        var sections = EffectiveConfigViews.GetViewsForContext(Context);

        // With no Status, the lookup is an empty dictionary, so every section is skipped and only
        // the empty wrapper div renders.
        var descriptorsBySection = Status != null
            ? DescriptorProvider.GetBySection(Status, sections)
            : new Dictionary<string, IReadOnlyList<EffectiveConfigFieldDescriptor>>();
        // Filtering is switched on by a whitespace check, while the term itself is trimmed. A
        // SearchTerm made only of whitespace therefore turns filtering off rather than searching
        // for spaces.
        bool filtering = !string.IsNullOrWhiteSpace(SearchTerm);
        string term = SearchTerm?.Trim() ?? "";

        foreach (var section in sections)
        {
            // Sections the provider returned no entry for are not rendered at all.
            if (!descriptorsBySection.TryGetValue(section.SectionId, out var descriptors))
            {
                continue;
            }

            var filteredDescriptors = filtering
                ? descriptors.Where(d => DescriptorMatchesSearch(d, term)).ToList()
                : descriptors.ToList();

            // A section that the filter leaves empty is hidden rather than shown with an empty
            // body.
            if (filteredDescriptors.Count == 0)
            {
                continue;
            }

            // While a search is active, every shown section is forced open, whatever
            // OpenSectionIds holds. Toggling a section then has no visible effect until the search
            // is cleared.
            bool isOpen = filtering || IsSectionOpen(section.SectionId);

            builder.OpenComponent<EffectiveConfigSectionPanel>(2);
            builder.AddComponentParameter(3, "SectionId", section.SectionId);
            builder.AddComponentParameter(4, "Title", section.Title);
            builder.AddComponentParameter(5, "Descriptors", filteredDescriptors);
            builder.AddComponentParameter(6, "IsOpen", isOpen);
            // Wraps the parent's callback so that the section id sent by the panel's header click
            // reaches OnSectionToggle.
            builder.AddComponentParameter(7, "OnToggle", EventCallback.Factory.Create<string>(this, OnSectionToggle));
            // Edit mode is passed twice: as a display-mode value, which the panel cascades to its
            // descendants, and as the plain bool.
            builder.AddComponentParameter(8, "DisplayMode", IsEditMode ? EffectiveConfigDisplayMode.Edit : EffectiveConfigDisplayMode.Normal);
            builder.AddComponentParameter(9, "IsEditMode", IsEditMode);
            builder.AddComponentParameter(10, "ActiveFieldKey", ActiveFieldKey);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
