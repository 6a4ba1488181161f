using System.Net;
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.Filters;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Models.Filters;

/// <summary>The file filter of the rules tables.</summary>
public sealed class FilterSourceFileFilterBuilder(IReadOnlyList<FilterPolicyRow> rows, string? managedFilePath)
    : Ui.SourceFileFilterBuilder(rows.Select(r => r.SourcePath), managedFilePath, "All config files");
