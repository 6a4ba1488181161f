using DnsmasqWebUI.Models.Config;

namespace DnsmasqWebUI.Tests;

/// <summary>
/// A bunit context over a temporary dnsmasq config tree (main file, managed conf and hosts
/// files) with the real dnsmasq, registered as Program registers the app.
/// </summary>
public abstract class PageTestContext : AppTestContext, IDisposable
{
    protected readonly string Root = Directory.CreateTempSubdirectory("dnsmasq-webui-page-").FullName;
    protected string DnsmasqPath = File.Exists("/usr/sbin/dnsmasq") ? "/usr/sbin/dnsmasq" : "dnsmasq";

    protected string MainConf => Path.Combine(Root, "dnsmasq.conf");
    protected string ManagedConf => Path.Combine(Root, "webui.conf");
    protected string ManagedHosts => Path.Combine(Root, "webui.hosts");

    protected string Write(string relativePath, params string[] lines)
    {
        var path = Path.Combine(Root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllLines(path, lines);
        return path;
    }

    protected override void Configure(ApplicationOptions options)
    {
        base.Configure(options);
        options.MainConfigPath = MainConf;
        options.ManagedFilePath = ManagedConf;
        options.ManagedHostsFilePath = ManagedHosts;
        options.DnsmasqPath = DnsmasqPath;
        options.ReloadCommand = "echo reloaded";
        options.StatusCommand = "echo active";
    }

    void IDisposable.Dispose() => Directory.Delete(Root, recursive: true);
}
