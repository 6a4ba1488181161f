using DnsmasqWebUI.Infrastructure.Services.Logs.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;

namespace DnsmasqWebUI.Infrastructure.Services.Logs;

/// <summary>
/// The app's own recent log lines (the last <see cref="Capacity"/>), filled by
/// <see cref="AppLogsLoggerProvider"/>.
/// </summary>
public sealed class AppLogsBuffer : IAppLogsBuffer, IApplicationSingleton
{
    public const int Capacity = 5000;
    private readonly object _lock = new();
    private readonly Queue<string> _recent = new();

    public IReadOnlyList<string> GetRecent(int maxLines = 500)
    {
        lock (_lock)
            return _recent.Skip(Math.Max(0, _recent.Count - maxLines)).ToList();
    }

    public void Enqueue(string line)
    {
        lock (_lock)
        {
            _recent.Enqueue(line);
            if (_recent.Count > Capacity)
                _recent.Dequeue();
        }
    }
}
