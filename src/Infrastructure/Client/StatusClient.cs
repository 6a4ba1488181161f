using System.Text.RegularExpressions;
using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Config.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Infrastructure.Shell.Abstractions;
using DnsmasqWebUI.Models.Config;
using DnsmasqWebUI.Models.Dnsmasq;
using Microsoft.Extensions.Options;

namespace DnsmasqWebUI.Infrastructure.Client;

/// <summary>
/// Assembles <see cref="DnsmasqServiceStatus"/> from the settings, the config snapshot,
/// dnsmasq --version and the status command.
/// </summary>
public sealed partial class StatusClient(
    IOptions<ApplicationOptions> options,
    IConfigSetCache configSetCache,
    IShellCommandRunner shell) : IStatusClient, IConfigSetClient, IApplicationSingleton
{
    /// <summary>The last version probe that succeeded; the installed binary rarely changes.</summary>
    private DnsmasqServiceStatus? _versionProbe;

    public async Task<DnsmasqServiceStatus?> GetStatusAsync(CancellationToken ct = default)
    {
        var settings = options.Value;
        var snapshot = configSetCache.GetSnapshot();
        var version = _versionProbe ?? await ProbeVersionAsync(settings.DnsmasqPath, ct);
        if (version.DnsmasqVersionError is null)
            _versionProbe = version;
        return version with
        {
            MainConfigPath = settings.MainConfigPath,
            MainConfigPathExists = File.Exists(settings.MainConfigPath),
            ManagedFilePath = settings.ManagedFilePath,
            ManagedFilePathExists = File.Exists(settings.ManagedFilePath),
            ManagedHostsFilePath = settings.ManagedHostsFilePath,
            ConfigFiles = snapshot.Set.Files,
            EffectiveConfig = snapshot.Config,
            EffectiveConfigSources = snapshot.Sources,
            AddnHostsPaths = snapshot.Config.AddnHostsPaths,
            NoHosts = snapshot.Config.NoHosts,
            DnsmasqStatus = await GetServiceStateAsync(settings.StatusCommand, ct),
            ReloadCommandConfigured = settings.ReloadCommandConfigured
        };
    }

    public Task<DnsmasqConfigSet?> GetConfigSetAsync(CancellationToken ct = default) =>
        Task.FromResult<DnsmasqConfigSet?>(configSetCache.GetSnapshot().Set);

    /// <summary>
    /// Line 1 of dnsmasq --version gives the version, line 2 the compile options, where a
    /// "no-" prefix marks a missing part. Without a readable answer the version error is set and
    /// every part counts as present, so no field is disabled on a guess.
    /// </summary>
    private async Task<DnsmasqServiceStatus> ProbeVersionAsync(string dnsmasqPath, CancellationToken ct)
    {
        var result = await shell.RunAsync(IShellCommandRunner.Quote(dnsmasqPath) + " --version", ct);
        var lines = result.StdOut.Split('\n');
        var match = VersionPattern().Match(lines[0]);
        if (!result.Success || !match.Success)
        {
            var reason = (result.StdErr + result.StdOut).Trim();
            return new DnsmasqServiceStatus
            {
                DnsmasqVersionError = $"Could not run {dnsmasqPath} --version (exit {result.ExitCode})" + (reason.Length > 0 ? ": " + reason : ".")
            };
        }

        var version = match.Groups[1].Value;
        var options = lines.Length > 1 ? lines[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) : [];
        bool Has(string token) => options.Contains(token, StringComparer.OrdinalIgnoreCase);
        return new DnsmasqServiceStatus
        {
            DnsmasqVersion = version,
            DnsmasqVersionSupported = System.Version.TryParse(version, out var v) && v >= System.Version.Parse(DnsmasqServiceStatus.MinimumVersion),
            DnsmasqSupportsDhcp = Has("DHCP"),
            DnsmasqSupportsTftp = Has("TFTP"),
            DnsmasqSupportsDnssec = Has("DNSSEC"),
            DnsmasqSupportsDbus = Has("DBus")
        };
    }

    /// <summary>The first line the status command prints, or "unknown".</summary>
    private async Task<string> GetServiceStateAsync(string? statusCommand, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(statusCommand))
            return "unknown";
        var state = (await shell.RunAsync(statusCommand, ct)).StdOut.Trim().Split('\n')[0].Trim();
        return state.Length > 0 ? state : "unknown";
    }

    [GeneratedRegex(@"version\s+(\S+)", RegexOptions.IgnoreCase)]
    private static partial Regex VersionPattern();
}
