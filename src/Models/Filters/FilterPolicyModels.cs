using System.Net;
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.Filters;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Models.Filters;

/// <summary>The resolver option a rule is a line of.</summary>
public enum FilterPolicyKind
{
    Address,
    Server,
    RevServer,
    Local,
    RebindDomainOk,
    BogusNxdomain,
    IgnoreAddress,
    FilterRr,
    Alias,
    Ipset,
    Nftset,
    ConnmarkAllowlist
}

/// <summary>
/// One rule line: its option, plain-language summary, raw value and where it comes from.
/// </summary>
public sealed record FilterPolicyRow(
    FilterPolicyKind Kind,
    FilterPolicyCategory Category,
    string OptionName,
    string Title,
    string Summary,
    string RawValue,
    string OccurrenceId,
    string? SourcePath,
    string? SourceLabel,
    ConfigValueSource? Source,
    bool IsDraftOnly,
    bool IsEditable);

/// <summary>The rules of one category.</summary>
public sealed record FilterPolicyGroup(FilterPolicyCategory Category, IReadOnlyList<FilterPolicyRow> Rows);

/// <summary>The filters of the rules tables; Editable true keeps editable rules, false read-only ones.</summary>
public sealed record FilterPolicyQueryState(string Search, FilterPolicyCategory? Category, string? SourcePathFilter, bool? Editable);

/// <summary>The file filter of the rules tables.</summary>
public sealed class FilterSourceFileFilterBuilder(IReadOnlyList<FilterPolicyRow> rows, string? managedFilePath)
    : Ui.SourceFileFilterBuilder(rows.Select(r => r.SourcePath), managedFilePath, "All config files");

/// <summary>
/// The option, kind and category of each rule type, and the category names.
/// </summary>
public static class FilterPolicyCategoryMap
{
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

    public static string CategoryChipLabel(FilterPolicyCategory category) => category switch
    {
        FilterPolicyCategory.Blocking => "Blocking",
        FilterPolicyCategory.SplitDns => "Split DNS",
        FilterPolicyCategory.Safety => "Safety",
        FilterPolicyCategory.ResponseShaping => "Response shaping",
        _ => "Sets"
    };

    public static string CategoryTitle(FilterPolicyCategory category) => category switch
    {
        FilterPolicyCategory.Blocking => "Blocking and sinkhole",
        FilterPolicyCategory.SplitDns => "Split DNS and local routing",
        FilterPolicyCategory.Safety => "Rebind and bogus answer safety",
        FilterPolicyCategory.ResponseShaping => "Response shaping",
        _ => "Aliases and firewall sets"
    };
}

/// <summary>
/// The guided address= form: all names or a domain path, answered with the null address or an IP;
/// a value the form cannot show stays raw. New rules start at a domain pattern, so an empty form
/// never blocks every name.
/// </summary>
public sealed class AddressEditorModel
{
    public bool RawMode { get; set; }
    public string RawLine { get; set; } = "";
    public AddressMatchMode MatchMode { get; set; } = AddressMatchMode.DomainPattern;
    public string DomainPath { get; set; } = "";
    public AddressResponseMode ResponseMode { get; set; } = AddressResponseMode.NullSinkhole;
    public string ResponseValue { get; set; } = "";

    public AddressRuleFields ToFields() => new(MatchMode, DomainPath, ResponseMode, ResponseValue, RawMode ? RawLine : null);

    public void ResetForAdd()
    {
        RawMode = false;
        RawLine = "";
        MatchMode = AddressMatchMode.DomainPattern;
        DomainPath = "";
        ResponseMode = AddressResponseMode.NullSinkhole;
        ResponseValue = "";
    }

    /// <summary>Reads "/d1[/d2…]/target"; anything else (e.g. an empty target) opens raw.</summary>
    public void LoadFrom(string rawValue)
    {
        ResetForAdd();
        var text = rawValue.Trim();
        var last = text.LastIndexOf('/');
        var target = last > 0 ? text[(last + 1)..] : "";
        var domains = last > 0 ? text[1..last] : "";
        if (!text.StartsWith('/') || domains.Length == 0 || (target != "#" && !IPAddress.TryParse(target, out _)))
        {
            RawMode = true;
            RawLine = text;
            return;
        }
        MatchMode = domains == "#" ? AddressMatchMode.AllDomains : AddressMatchMode.DomainPattern;
        DomainPath = domains == "#" ? "" : domains;
        ResponseMode = target == "#" ? AddressResponseMode.NullSinkhole : AddressResponseMode.SpecificIp;
        ResponseValue = target == "#" ? "" : target;
    }
}

/// <summary>
/// The guided split-DNS form: forward a domain to a server (server=/d/ip), send a reverse zone to
/// a server (rev-server=net,ip), or answer a domain locally only (local=/d/).
/// </summary>
public sealed class SplitDnsEditorModel
{
    public SplitDnsRuleMode Mode { get; set; }
    public string DomainPath { get; set; } = "";
    public string UpstreamServer { get; set; } = "";
    public string ReverseNetwork { get; set; } = "";

    /// <summary>Null when a field the mode needs is empty.</summary>
    public string? TryBuildConfigLine()
    {
        var domain = DomainPath.Trim().Trim('/');
        var server = UpstreamServer.Trim();
        var network = ReverseNetwork.Trim();
        return Mode switch
        {
            SplitDnsRuleMode.Forward => domain.Length > 0 && server.Length > 0 ? $"/{domain}/{server}" : null,
            SplitDnsRuleMode.Reverse => network.Length > 0 && server.Length > 0 ? $"{network},{server}" : null,
            _ => $"/{domain}/"
        };
    }

    public void Reset()
    {
        Mode = SplitDnsRuleMode.Forward;
        DomainPath = UpstreamServer = ReverseNetwork = "";
    }

    /// <summary>"/d/server" forwards; "/d/" without a server is the same as local=/d/.</summary>
    public void LoadFromServerValue(string value)
    {
        Reset();
        var text = value.Trim();
        var last = text.LastIndexOf('/');
        if (text.StartsWith('/') && last > 0)
        {
            DomainPath = text[1..last];
            UpstreamServer = text[(last + 1)..];
        }
        else
            UpstreamServer = text;
        Mode = text.StartsWith('/') && UpstreamServer.Length == 0 ? SplitDnsRuleMode.LocalOnly : SplitDnsRuleMode.Forward;
    }

    public void LoadFromRevServerValue(string value)
    {
        Reset();
        Mode = SplitDnsRuleMode.Reverse;
        var parts = value.Split(',', 2, StringSplitOptions.TrimEntries);
        ReverseNetwork = parts[0];
        UpstreamServer = parts.Length > 1 ? parts[1] : "";
    }

    public void LoadFromLocalValue(string value)
    {
        Reset();
        Mode = SplitDnsRuleMode.LocalOnly;
        DomainPath = value.Trim().Trim('/');
    }
}
