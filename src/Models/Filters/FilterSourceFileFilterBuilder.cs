namespace DnsmasqWebUI.Models.Filters;

/// <summary>The file filter of the rules tables.</summary>
public sealed class FilterSourceFileFilterBuilder(IReadOnlyList<FilterPolicyRow> rows, string? managedFilePath)
    : Ui.SourceFileFilterBuilder(rows.Select(r => r.SourcePath), managedFilePath, "All config files");
