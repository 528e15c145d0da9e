/*
 * Adapts the Microsoft.Extensions.Logging ILogger interface onto this program's ILog, so
 * components that expect an ILogger write into the log4net-backed log. Every level reports as
 * enabled, and scopes are not supported.
 */
using Microsoft.Extensions.Logging;

namespace Zenlelio.Micro.SuiteInstaller.Core;

public class LoggerToLog : ILogger
{
    private readonly ILog innerLogger;

    public LoggerToLog(Type type)
    {
        this.innerLogger = LoggerFactory.GetLogger();
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        // Without a formatter, the text falls back to the exception's message, or to an empty
        // string when there is no exception either.
        string message = formatter != null ? formatter.Invoke(state, exception) : exception != null ? exception.Message : string.Empty;

        switch (logLevel)
        {
            case LogLevel.Error:
            case LogLevel.Critical:
                // Error and Critical log the formatted message together with the exception.
                this.innerLogger.Error($" {eventId}: {message}", exception);
                break;

            case LogLevel.Warning:
                // Warnings are written at Info level without the level name and without the
                // exception.
                this.innerLogger.Info($" {eventId}: {message}");
                break;

            case LogLevel.Trace:
            case LogLevel.None:
            case LogLevel.Debug:
            case LogLevel.Information:
            default:
                // For example, event id 5 with no name at Debug level gives " 5 Debug: text".
                this.innerLogger.Info($" {eventId} {logLevel}: {message}");
                break;
        }
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        return true;
    }

    public IDisposable? BeginScope<TState>(TState state)
    {
        // Callers receive no scope object, so nothing is tracked between the start and end of a
        // scope.
        return null;
    }
}
