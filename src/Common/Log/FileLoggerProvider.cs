/*
 * Turns each log entry into one timestamped line and appends it to a single file. Every logger the
 * provider creates hands its finished line back to the provider's Write. Write serializes appends
 * from all loggers and threads under one lock, so lines from different categories never
 * interleave.
 */
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.Common.Log;

/// <summary>
/// Appends log lines to the launcher's log file, the same file fatal errors go to.
/// </summary>
public sealed class FileLoggerProvider : ILoggerProvider
{
    private readonly object _lock = new();
    /// <summary>
    /// The path is resolved once, when the provider is constructed, and every logger shares it.
    /// </summary>
    private readonly string _path = new ApplicationPaths().GetLogsFilePath();

    public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

    /// <summary>
    /// There is nothing to release, because each write opens and closes the file itself.
    /// </summary>
    public void Dispose()
    {
    }

    private void Write(string line)
    {
        lock (_lock)
        {
            // The directory is created on every write, so a log folder deleted while the app runs
            // is recreated.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.AppendAllText(_path, line);
        }
    }

    private sealed class FileLogger(FileLoggerProvider provider, string category) : ILogger
    {
        /// <summary>
        /// Scopes are not supported: the state is ignored and no scope object is returned.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Every level except None is written.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            // The line holds local time to the second, the level in upper case such as WARNING,
            // the category, and the formatted message.
            var line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {logLevel.ToString().ToUpperInvariant()} {category}: {formatter(state, exception)}";
            if (exception != null)
                line += Environment.NewLine + exception;
            provider.Write(line + Environment.NewLine);
        }
    }
}
