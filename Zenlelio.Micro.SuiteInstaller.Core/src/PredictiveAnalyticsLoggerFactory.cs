/*
 * Builds a new product-usage analytics logger on each call. The usage data goes to a file writer
 * in the ProgramData logging folder, while the analytics logger's own diagnostics go through
 * LoggerToLog into the regular log.
 */
using System.Diagnostics;

using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Logging.Abstractions;

using Zenlelio.Micro.PredictiveAnalyticsLogger;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.PredictiveAnalytics;

namespace Zenlelio.Micro.SuiteInstaller.Core;
public static class PredictiveAnalyticsLoggerFactory
{
    private const string LogFileName = "MISADEX_ProductUsage.log";
    private const string LogFileExtension = ".xml";
    private const string LogEntryPrefix = "";

    public static IPredictiveAnalyticsLogger GetLogger()
    {
        // Frame 1 is the method that called GetLogger, and the factory's own type is used when its
        // declaring type cannot be resolved.
        Type type = new StackFrame(1).GetMethod()?.DeclaringType ?? typeof(PredictiveAnalyticsLoggerFactory);
        // The path is expanded on every call, and an unset variable leaves %ProgramData% in the
        // path as literal text.
        var misadexFilePredictiveDataWriter = new MisadexFilePredictiveDataWriter(new FileLoggingOptions(Environment.ExpandEnvironmentVariables("%ProgramData%\\Selmenex Zenlelio\\Logging"),
            LogFileName, LogFileExtension));
        var options = new PredictiveAnalyticsLoggerOptions(LogEntryPrefix);
        var logger = new LoggerToLog(type);
        var predictiveAnalyticsLogger = new PredictiveAnalyticsLogger.PredictiveAnalyticsLogger(misadexFilePredictiveDataWriter, logger, options);
        return predictiveAnalyticsLogger;
    }
}
