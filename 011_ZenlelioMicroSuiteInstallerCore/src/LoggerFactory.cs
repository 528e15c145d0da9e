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
        var loggingService = ServiceLocator.GetInstance<ILoggingService>();
        return loggingService.GetLogger(type);
    }
}
