namespace DnsmasqWebUI.Models.Filters;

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
