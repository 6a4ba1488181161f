using DnsmasqWebUI.Infrastructure.Services.Logs.Abstractions;
using Microsoft.Extensions.Logging;

namespace DnsmasqWebUI.Infrastructure.Services.Logs;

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
