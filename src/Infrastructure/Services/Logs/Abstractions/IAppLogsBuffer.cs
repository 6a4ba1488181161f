namespace DnsmasqWebUI.Infrastructure.Services.Logs.Abstractions;

/// <summary>
/// Buffer for UI application log lines.
/// </summary>
public interface IAppLogsBuffer
{
    /// <summary>
    /// Recent lines (snapshot).
    /// </summary>
    IReadOnlyList<string> GetRecent(int maxLines = 500);

    /// <summary>
    /// Adds a line.
    /// </summary>
    void Enqueue(string line);
}
