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
    /// Adds a line; it remains pending until the next DrainPending call.
    /// </summary>
    void Enqueue(string line);

    /// <summary>
    /// Drains the pending lines.
    /// </summary>
    IReadOnlyList<string> DrainPending();
}
