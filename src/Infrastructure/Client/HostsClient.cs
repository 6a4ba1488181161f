/*
 * Reads hosts files for the hosts page. The managed file is parsed straight into entries. The
 * read-only rows are gathered from sources built from the cached config snapshot, skipping the
 * managed hosts file and any missing path. Each row keeps its kind, path and line, and its
 * effective names come from HostsEffectiveNames.Expand with the expand-hosts flag and the
 * configured domains.
 */
using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.DnsmasqConfig;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Config.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Config;
using DnsmasqWebUI.Models.Hosts;
using Microsoft.Extensions.Options;

namespace DnsmasqWebUI.Infrastructure.Client;

/// <summary>
/// Reads the hosts files: the managed one as entries, and the others (/etc/hosts unless no-hosts,
/// every addn-hosts file or folder, the hostsdir folder) as read-only rows.
/// </summary>
public sealed class HostsClient(IOptions<ApplicationOptions> options, IConfigSetCache configSetCache) : IHostsClient, IApplicationSingleton
{
    public const string SystemHostsPath = "/etc/hosts";

    public async Task<IReadOnlyList<HostEntry>> GetHostsAsync()
    {
        var path = options.Value.ManagedHostsFilePath;
        // A blank setting or a missing file yields an empty list rather than an error.
        return string.IsNullOrWhiteSpace(path) || !File.Exists(path) ? [] : HostsFileLineParser.Parse(await File.ReadAllLinesAsync(path));
    }

    public async Task<IReadOnlyList<HostsPageRow>> GetUnifiedRowsAsync(bool expandHosts, bool noHosts, string managedHostsFilePath)
    {
        var config = configSetCache.GetSnapshot().Config;
        var domains = config.DomainValues ?? [];
        // /etc/hosts is always listed but marked inactive under no-hosts, so its rows still show,
        // with a reason, instead of disappearing.
        var sources = new List<(HostsRowSourceKind Kind, string Path, bool Active)> { (HostsRowSourceKind.SystemHosts, SystemHostsPath, !noHosts) };
        sources.AddRange((config.AddnHostsPaths ?? []).SelectMany(FilesOf).Select(p => (HostsRowSourceKind.AddnHosts, p, true)));
        if (!string.IsNullOrWhiteSpace(config.HostsdirPath))
            sources.AddRange(FilesOf(config.HostsdirPath).Select(p => (HostsRowSourceKind.Hostsdir, p, true)));

        var rows = new List<HostsPageRow>();
        // The managed hosts file is excluded by full-path comparison, so it does not appear twice
        // when an addn-hosts line or hostsdir names it.
        foreach (var (kind, path, active) in sources.Where(s => !DnsmasqConfIncludeParser.IsSamePath(s.Path, managedHostsFilePath)))
        {
            if (!File.Exists(path))
                continue;
            // The row id joins kind, path and line number, for example AddnHosts:/etc/extra:12, so
            // ids stay unique across files; passthrough lines are dropped.
            rows.AddRange(HostsFileLineParser.Parse(await File.ReadAllLinesAsync(path)).Where(e => !e.IsPassthrough).Select(e => new HostsPageRow(
                $"{kind}:{path}:{e.LineNumber}", kind, path,
                IsActive: active,
                IsEditable: false,
                UnavailableReason: active ? null : "no-hosts is set: dnsmasq does not read /etc/hosts.",
                Address: e.Address,
                Names: e.Names,
                EffectiveNames: HostsEffectiveNames.Expand(e.Names, expandHosts, domains, e.Address),
                IsComment: e.IsComment,
                LineNumber: e.LineNumber,
                InlineComment: e.InlineComment)));
        }
        return rows;
    }

    /// <summary>A file, or the files of a folder in name order.</summary>
    private static IEnumerable<string> FilesOf(string path) =>
        Directory.Exists(path) ? Directory.GetFiles(path).Order(StringComparer.Ordinal) : [path];
}
