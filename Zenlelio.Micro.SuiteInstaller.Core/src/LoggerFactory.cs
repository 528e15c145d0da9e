using System.Diagnostics;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core;

public static class LoggerFactory
{
    /// <summary>
    /// Names the logger after the type of the method that called this one, one frame up; falls back
    /// to this factory's type.
    /// </summary>
    public static ILog GetLogger()
    {
        Type type = new StackFrame(1).GetMethod()?.DeclaringType ?? typeof(LoggerFactory);
        // Classes built while the container itself is built (the auto-activated licence manager)
        // ask before ServiceLocator holds it; they get the log4net service the container registers.
        var loggingService = ServiceLocator.TryGetInstance<ILoggingService>() ?? new Log4NetLoggingService();
        return loggingService.GetLogger(type);
    }
}
