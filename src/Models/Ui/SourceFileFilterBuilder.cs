namespace DnsmasqWebUI.Models.Ui;

/// <summary>
/// The file filter of a page's table: "all files", the managed file (even without rows), then
/// every other source file, each with its row count. Values are the full paths; "" is all.
/// </summary>
public abstract class SourceFileFilterBuilder(IEnumerable<string?> rowPaths, string? managedFilePath, string allLabel)
    : IGroupedSelectBuilder<string>
{
    private readonly IReadOnlyList<string> _paths = rowPaths.Where(p => !string.IsNullOrEmpty(p)).Select(p => p!).ToList();

    public GroupedSelectModel<string> Build()
    {
        int Count(string path) => _paths.Count(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
        GroupedSelectOption<string> Option(string path) => new(path, Path.GetFileName(path), path, Count(path));
        var sections = new List<GroupedSelectSection<string>>();
        if (!string.IsNullOrEmpty(managedFilePath))
            sections.Add(new(0, "managed", "Managed file", [Option(managedFilePath)]));
        var others = _paths
            .Where(p => !string.Equals(p, managedFilePath, StringComparison.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Order(StringComparer.Ordinal)
            .Select(Option)
            .ToList();
        if (others.Count > 0)
            sections.Add(new(1, "readonly", "Other files", others));
        return new GroupedSelectModel<string>(new GroupedSelectOption<string>("", allLabel, Count: _paths.Count), sections);
    }

    public string GetSummaryText(string selectedValue) =>
        string.IsNullOrWhiteSpace(selectedValue) ? allLabel : Path.GetFileName(selectedValue);

    public string TriggerTitle => "Source file";

    public string TriggerAriaLabel => "Filter by source file";

    public string MenuAriaLabel => "Source files";
}
