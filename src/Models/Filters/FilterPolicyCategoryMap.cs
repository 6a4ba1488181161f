/*
 * Static lookup tables for rule types. Each option name maps to its kind, its category and a
 * display title. Each category maps to a short chip label and a longer heading.
 */
namespace DnsmasqWebUI.Models.Filters;

/// <summary>
/// The option, kind and category of each rule type, and the category names.
/// </summary>
public static class FilterPolicyCategoryMap
{
    /// <summary>
    /// A list, not a dictionary, so finding an entry by option name or kind scans it in order. Each
    /// option name and kind appears once, while several options share a category, such as the three
    /// split-DNS options.
    /// </summary>
    public static readonly IReadOnlyList<(string OptionName, FilterPolicyKind Kind, FilterPolicyCategory Category, string Title)> Options =
    [
        ("address", FilterPolicyKind.Address, FilterPolicyCategory.Blocking, "Address override"),
        ("server", FilterPolicyKind.Server, FilterPolicyCategory.SplitDns, "Forward domain"),
        ("rev-server", FilterPolicyKind.RevServer, FilterPolicyCategory.SplitDns, "Reverse zone"),
        ("local", FilterPolicyKind.Local, FilterPolicyCategory.SplitDns, "Local only"),
        ("rebind-domain-ok", FilterPolicyKind.RebindDomainOk, FilterPolicyCategory.Safety, "Rebind allowed"),
        ("bogus-nxdomain", FilterPolicyKind.BogusNxdomain, FilterPolicyCategory.Safety, "Bogus NXDOMAIN"),
        ("ignore-address", FilterPolicyKind.IgnoreAddress, FilterPolicyCategory.Safety, "Ignored address"),
        ("filter-rr", FilterPolicyKind.FilterRr, FilterPolicyCategory.ResponseShaping, "RR filter"),
        ("alias", FilterPolicyKind.Alias, FilterPolicyCategory.SetTargeting, "Address alias"),
        ("ipset", FilterPolicyKind.Ipset, FilterPolicyCategory.SetTargeting, "ipset"),
        ("nftset", FilterPolicyKind.Nftset, FilterPolicyCategory.SetTargeting, "nftset"),
        ("connmark-allowlist", FilterPolicyKind.ConnmarkAllowlist, FilterPolicyCategory.SetTargeting, "Connmark allowlist")
    ];

    /// <summary>
    /// SetTargeting has no arm of its own and falls to the default. Any enum value not named above
    /// would also read as "Sets".
    /// </summary>
    public static string CategoryChipLabel(FilterPolicyCategory category) => category switch
    {
        FilterPolicyCategory.Blocking => "Blocking",
        FilterPolicyCategory.SplitDns => "Split DNS",
        FilterPolicyCategory.Safety => "Safety",
        FilterPolicyCategory.ResponseShaping => "Response shaping",
        _ => "Sets"
    };

    /// <summary>
    /// As with the chip label, SetTargeting and any unnamed category get the default heading,
    /// "Aliases and firewall sets".
    /// </summary>
    public static string CategoryTitle(FilterPolicyCategory category) => category switch
    {
        FilterPolicyCategory.Blocking => "Blocking and sinkhole",
        FilterPolicyCategory.SplitDns => "Split DNS and local routing",
        FilterPolicyCategory.Safety => "Rebind and bogus answer safety",
        FilterPolicyCategory.ResponseShaping => "Response shaping",
        _ => "Aliases and firewall sets"
    };
}
