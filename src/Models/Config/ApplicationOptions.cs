namespace DnsmasqWebUI.Models.Config;

/// <summary>
/// Settings of the section "Application" (appsettings.json, environment variables such as
/// Application__MainConfigPath, or the command line).
/// </summary>
public class ApplicationOptions
{
    public const string SectionName = "Application";

    /// <summary>Browser-tab and brand title; empty uses the default.</summary>
    public string? Title { get; set; }

    /// <summary>The configured title, or "Dnsmasq Web UI" when none is set.</summary>
    public string EffectiveTitle => string.IsNullOrWhiteSpace(Title) ? "Dnsmasq Web UI" : Title.Trim();

    /// <summary>dnsmasq's main config file, where its load order starts.</summary>
    public string MainConfigPath { get; set; } = "/etc/dnsmasq.conf";

    /// <summary>The conf file this app writes; dnsmasq loads it through the user's conf-file or conf-dir.</summary>
    public string? ManagedFilePath { get; set; }

    /// <summary>The hosts file this app writes; dnsmasq loads it through the user's addn-hosts.</summary>
    public string? ManagedHostsFilePath { get; set; }

    /// <summary>The dnsmasq binary used for --version and --test.</summary>
    public string DnsmasqPath { get; set; } = "dnsmasq";

    /// <summary>Shell line that makes dnsmasq load its config again; empty hides the reload actions.</summary>
    public string? ReloadCommand { get; set; }

    public bool ReloadCommandConfigured => !string.IsNullOrWhiteSpace(ReloadCommand);

    /// <summary>Shell line whose trimmed output is the service state (e.g. systemctl is-active dnsmasq).</summary>
    public string? StatusCommand { get; set; }

    /// <summary>Shell line that prints dnsmasq's log when log-facility is not a file.</summary>
    public string? LogsCommand { get; set; }

    /// <summary>Latest-release document (tag_name, html_url) that the update check reads.</summary>
    public string? UpdateCheckUrl { get; set; }
}
