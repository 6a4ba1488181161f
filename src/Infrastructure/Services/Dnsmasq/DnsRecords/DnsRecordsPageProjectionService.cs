/*
 * Turns the saved and drafted values of each DNS record option into page rows, then filters them
 * for display. BuildRows walks Options in order, pairs each value with its source line, parses it
 * with that option's codec and overrides the codec's identity and editability from the occurrence.
 * It then attaches syntax and incompleteness issues to each row. A final pass adds duplicate and
 * CNAME/host-record clash warnings, which need all rows at once. FilterRows narrows the built rows
 * by the page query.
 */
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

/// <summary>
/// Builds the rows of every DNS record option from its draft-aware list, pairing each value with
/// the line it was read from, and marks the issues the Status column describes: a value dnsmasq's
/// syntax refuses, a duplicate line, an incomplete line, and a CNAME alias that is also a
/// host-record name.
/// </summary>
public sealed class DnsRecordsPageProjectionService(IDnsRecordDirectiveCodecProvider codecs, IOptionSemanticValidator validator)
    : IDnsRecordsPageProjectionService, IApplicationSingleton
{
    /// <summary>The record options in the order of the page's chips, then the advanced ones.</summary>
    private static readonly string[] Options =
    [
        "cname", "host-record", "txt-record", "ptr-record", "mx-host", "srv-host", "naptr-record", "caa-record", "dns-rr",
        "dynamic-host", "interface-name", "synth-domain", "auth-zone", "auth-soa", "auth-sec-servers", "auth-peer"
    ];

    /// <summary>
    /// Pairs the option's items read from status with the current draft-aware values. An option
    /// with no accessor or item getter is projected against an empty list.
    /// </summary>
    public IReadOnlyList<ConfigValueOccurrence> ProjectOccurrences(DnsmasqServiceStatus status, string optionName, IReadOnlyList<string> currentValues) =>
        ConfigValueOccurrence.Project(optionName, EffectiveConfigOptionAccessors.Get(optionName)?.GetItems?.Invoke(status) ?? [], currentValues);

    public IReadOnlyList<DnsRecordRow> BuildRows(DnsmasqServiceStatus status, Func<string, IReadOnlyList<string>> getEffectiveValues)
    {
        var rows = new List<DnsRecordRow>();
        foreach (var option in Options)
        {
            // codecs.Get throws for an option without a registered codec, so every entry in
            // Options needs one.
            var codec = codecs.Get(option);
            foreach (var occurrence in ProjectOccurrences(status, option, getEffectiveValues(option)))
            {
                // The codec builds its id from the effective index, but the id, occurrence id,
                // draft flag and editability are replaced below with the occurrence's values.
                var row = codec.Parse(new ValueWithSource(occurrence.Value, occurrence.Source), occurrence.EffectiveIndex);
                // A value without a source line falls back to the managed file path, and its label
                // becomes just that path's file name instead of file:line.
                var sourcePath = occurrence.Source?.FilePath ?? status.ManagedFilePath;
                // The codec's issues are replaced, not merged: syntax errors first, then
                // incompleteness warnings.
                rows.Add(row with
                {
                    Id = occurrence.OccurrenceId,
                    OccurrenceId = occurrence.OccurrenceId,
                    IsDraftOnly = occurrence.IsDraftOnly,
                    IsEditable = occurrence.Source?.IsReadOnly != true,
                    SourcePath = sourcePath,
                    SourceLabel = occurrence.Source is null ? Path.GetFileName(sourcePath) : row.SourceLabel,
                    Issues = SyntaxIssues(option, occurrence.Value).Concat(IncompleteIssues(row)).ToList()
                });
            }
        }
        return AddDuplicateAndAliasIssues(rows);
    }

    public IReadOnlyList<DnsRecordRow> FilterRows(IReadOnlyList<DnsRecordRow> rows, DnsRecordsQueryState query)
    {
        // A blank search matches every row. Otherwise a row passes when its option name, raw
        // value, summary, source path or label contains the text, ignoring case, and every other
        // condition also holds.
        var search = query.Search.Trim();
        return rows.Where(r =>
                MatchesFamily(r.Family, query.UiFamily)
                && (query.SourcePathFilter is null || string.Equals(r.SourcePath, query.SourcePathFilter, StringComparison.OrdinalIgnoreCase))
                && (query.ShowReadOnly || r.IsEditable)
                && (!query.OnlyWithIssues || r.Issues.Count > 0)
                && (search.Length == 0 || new[] { r.OptionName, r.RawValue, r.Summary, r.SourcePath, r.SourceLabel }
                    .Any(t => t?.Contains(search, StringComparison.OrdinalIgnoreCase) == true)))
            .ToList();
    }

    /// <summary>
    /// Each chip other than All matches only its own record family. Any other UI value matches the
    /// families where IsAdvancedFamily is true.
    /// </summary>
    private static bool MatchesFamily(DnsRecordFamily family, DnsRecordsUiFamily ui) => ui switch
    {
        DnsRecordsUiFamily.All => true,
        DnsRecordsUiFamily.Cname => family == DnsRecordFamily.Cname,
        DnsRecordsUiFamily.HostRecord => family == DnsRecordFamily.HostRecord,
        DnsRecordsUiFamily.Txt => family == DnsRecordFamily.Txt,
        DnsRecordsUiFamily.Ptr => family == DnsRecordFamily.Ptr,
        DnsRecordsUiFamily.Mx => family == DnsRecordFamily.Mx,
        DnsRecordsUiFamily.Srv => family == DnsRecordFamily.Srv,
        _ => family.IsAdvancedFamily()
    };

    /// <summary>
    /// Only options whose special semantics define validation are checked. A non-null validator
    /// message becomes one Error issue; otherwise the row gets none.
    /// </summary>
    private IEnumerable<DnsRecordIssue> SyntaxIssues(string option, string value) =>
        EffectiveConfigSpecialOptionSemantics.TryGetSemantics(option)?.Validation is { } semantics
        && validator.ValidateMultiItem(option, value, semantics) is { } error
            ? [new DnsRecordIssue(FieldIssueSeverity.Error, error)]
            : [];

    /// <summary>A line without the part that makes it a record.</summary>
    private static IEnumerable<DnsRecordIssue> IncompleteIssues(DnsRecordRow row)
    {
        // Each payload arm names the parts it lacks. For example, "srv-host=_sip._tcp.x,,5060" has
        // a port but a null target, so it warns. Payload types without an arm get no warning.
        var missing = row.Payload switch
        {
            CnamePayload p => p.Aliases.Count == 0 || p.Target.Length == 0 ? "an alias and a target" : null,
            HostRecordPayload p => p.Owners.Count == 0 || (p.IPv4 is null && p.IPv6 is null) ? "a name and an address" : null,
            MxPayload p => p.Domain.Length == 0 ? "a domain" : null,
            PtrPayload p => p.Name.Length == 0 || p.Target is null ? "a name and a target" : null,
            TxtPayload p => p.Name.Length == 0 ? "a name" : null,
            SrvPayload p => p.ServiceName.Length == 0 || (p.Target is null && p.Port is not null) ? "a service and a target" : null,
            InterfaceNamePayload p => p.DnsName.Length == 0 || p.InterfaceSpec.Length == 0 ? "a name and an interface" : null,
            DynamicHostPayload p => p.Name.Length == 0 || p.Interface.Length == 0 ? "a name and an interface" : null,
            NaptrPayload p => p.Name.Length == 0 || p.Order.Length == 0 || p.Preference.Length == 0 ? "a name, an order and a preference" : null,
            CaaPayload p => p.Name.Length == 0 || p.Flags.Length == 0 || p.Tag.Length == 0 || p.Value.Length == 0 ? "a name, flags, a tag and a value" : null,
            DnsRrPayload p => p.Name.Length == 0 || p.RrNumber.Length == 0 ? "a name and an RR number" : null,
            SynthDomainPayload p => p.Domain.Length == 0 || p.AddressRange.Length == 0 ? "a domain and an address range" : null,
            _ => null
        };
        // Incompleteness is a Warning, for example "Incomplete mx-host: needs a domain.", while
        // syntax problems are Errors.
        return missing is null ? [] : [new DnsRecordIssue(FieldIssueSeverity.Warning, $"Incomplete {row.OptionName}: needs {missing}.")];
    }

    private static IReadOnlyList<DnsRecordRow> AddDuplicateAndAliasIssues(List<DnsRecordRow> rows)
    {
        // Rows count as duplicates when option name and raw value are equal with ordinal
        // comparison. Every row of such a group is warned, including the first.
        var duplicates = rows.GroupBy(r => (r.OptionName, r.RawValue)).Where(g => g.Count() > 1).Select(g => g.Key).ToHashSet();
        var hostNames = rows.Select(r => r.Payload).OfType<HostRecordPayload>().SelectMany(p => p.Owners).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var aliases = rows.Select(r => r.Payload).OfType<CnamePayload>().SelectMany(p => p.Aliases).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return rows.Select(r =>
        {
            var extra = new List<DnsRecordIssue>();
            if (duplicates.Contains((r.OptionName, r.RawValue)))
                extra.Add(new(FieldIssueSeverity.Warning, $"Duplicate {r.OptionName} line."));
            // Only the first clashing name per row is reported. Both the CNAME row and the
            // host-record row get a warning.
            var clash = r.Payload switch
            {
                CnamePayload p => p.Aliases.FirstOrDefault(hostNames.Contains),
                HostRecordPayload p => p.Owners.FirstOrDefault(aliases.Contains),
                _ => null
            };
            if (clash is not null)
                extra.Add(new(FieldIssueSeverity.Warning, $"{clash} is both a CNAME alias and a host-record name."));
            // Rows with nothing to add are returned as they are. Others keep their earlier issues,
            // with the new ones appended.
            return extra.Count == 0 ? r : r with { Issues = [.. r.Issues, .. extra] };
        }).ToList();
    }
}
