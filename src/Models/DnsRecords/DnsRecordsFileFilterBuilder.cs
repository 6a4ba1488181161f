namespace DnsmasqWebUI.Models.DnsRecords;

/// <summary>
/// The file filter of the records table.
/// </summary>
public sealed class DnsRecordsFileFilterBuilder(IReadOnlyList<DnsRecordRow> rows, string? managedFilePath)
    : Ui.SourceFileFilterBuilder(rows.Select(r => r.SourcePath), managedFilePath, "All config files");
