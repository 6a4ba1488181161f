using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Models.DnsRecords;

/// <summary>
/// One record line of a DNS record option (cname=, host-record=, …) as the page shows it.
/// RawValue is the value exactly as it stands in the option's list.
/// </summary>
public sealed record DnsRecordRow(
    string Id,
    string OccurrenceId,
    string OptionName,
    DnsRecordFamily Family,
    int EffectiveIndex,
    string RawValue,
    string? SourcePath,
    string? SourceLabel,
    ConfigValueSource? Source,
    bool IsDraftOnly,
    bool IsEditable,
    DnsRecordPayload Payload,
    IReadOnlyList<DnsRecordIssue> Issues,
    string Summary);

/// <summary>
/// A problem found on a record line.
/// </summary>
public sealed record DnsRecordIssue(FieldIssueSeverity Severity, string Message);

/// <summary>
/// What a record editor hands back on Save.
/// </summary>
public sealed record DnsRecordEditorResult(DnsRecordRow Row, bool IsNew);

/// <summary>
/// The filters of the records table.
/// </summary>
public sealed record DnsRecordsQueryState(string Search, DnsRecordsUiFamily UiFamily, string? SourcePathFilter, bool ShowReadOnly, bool OnlyWithIssues);
