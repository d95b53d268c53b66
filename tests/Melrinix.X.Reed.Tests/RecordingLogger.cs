/*
 * Collects each formatted log line into Lines, whatever its level or category, so tests can assert
 * the exact messages in order.
 */
using Microsoft.Extensions.Logging;

namespace Melrinix.X.Reed.Tests;

/// <summary>
/// Logger, and provider of itself, that keeps each formatted line.
/// </summary>
public sealed class RecordingLogger : ILogger, ILoggerProvider
{
    /// <summary>
    /// Returning itself means every category's logger writes to the same Lines list.
    /// </summary>
    public ILogger CreateLogger(string categoryName) => this;

    public void Dispose() { }

    public List<string> Lines { get; } = new();

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
        Func<TState, Exception?, string> formatter) => Lines.Add(formatter(state, exception));
}
