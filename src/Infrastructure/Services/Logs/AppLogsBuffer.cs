using DnsmasqWebUI.Infrastructure.Services.Logs.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using Microsoft.Extensions.Logging;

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

/// <summary>
/// Writes every log entry of the app, one line each, into the app logs buffer.
/// </summary>
public sealed class AppLogsLoggerProvider(IAppLogsBuffer buffer) : ILoggerProvider
{
    public ILogger CreateLogger(string categoryName) => new BufferLogger(buffer, categoryName);

    public void Dispose()
    {
    }

    private sealed class BufferLogger(IAppLogsBuffer buffer, string category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {logLevel} {category}: {formatter(state, exception)}";
            buffer.Enqueue(exception is null ? line : line + " " + exception.Message);
        }
    }
}
