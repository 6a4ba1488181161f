/*
 * Gives non-UI tests a unique temporary folder and a service provider built from the app's own
 * registrations, with the config, managed config and managed hosts paths pointing into that
 * folder. The provider is built on first use of Services, after the constructor and any files a
 * test has written. Subclasses can override Configure to change options, and Dispose tears down
 * the provider and then the folder.
 */
using DnsmasqWebUI.Models.Config;
using Microsoft.Extensions.DependencyInjection;

namespace DnsmasqWebUI.Tests;

/// <summary>
/// A temporary dnsmasq config tree and the app's services registered over it, as Program
/// registers them.
/// </summary>
public abstract class TempConfigTree : IDisposable
{
    /// <summary>
    /// Each instance gets its own uniquely named folder, so tests running in parallel do not share
    /// files.
    /// </summary>
    protected readonly string Root = Directory.CreateTempSubdirectory("dnsmasq-webui-test-").FullName;
    private ServiceProvider? _services;

    protected string MainConf => Path.Combine(Root, "dnsmasq.conf");
    /// <summary>
    /// The managed files sit in a "managed" subfolder, which Write creates when a test writes to
    /// it.
    /// </summary>
    protected string ManagedConf => Path.Combine(Root, "managed", "webui.conf");
    protected string ManagedHosts => Path.Combine(Root, "managed", "webui.hosts");

    /// <summary>Writes a file under the tree (folders included) and returns its full path.</summary>
    protected string Write(string relativePath, params string[] lines)
    {
        var path = Path.Combine(Root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllLines(path, lines);
        return path;
    }

    /// <summary>
    /// Built once and cached; later calls reuse the same provider.
    /// </summary>
    protected IServiceProvider Services => _services ??= BuildServices();

    protected T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    protected virtual void Configure(ApplicationOptions options)
    {
        options.MainConfigPath = MainConf;
        options.ManagedFilePath = ManagedConf;
        options.ManagedHostsFilePath = ManagedHosts;
    }

    private ServiceProvider BuildServices()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddHttpClient();
        services.AddApplicationServices();
        // Passing the virtual Configure as the delegate lets a subclass's overrides take effect
        // when the options are built.
        services.Configure<ApplicationOptions>(Configure);
        return services.BuildServiceProvider();
    }

    public void Dispose()
    {
        // Disposes the provider and its services before the folder they point at is removed.
        _services?.Dispose();
        Directory.Delete(Root, recursive: true);
    }
}
