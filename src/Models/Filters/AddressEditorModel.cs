using System.Net;
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.Filters;

namespace DnsmasqWebUI.Models.Filters;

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
