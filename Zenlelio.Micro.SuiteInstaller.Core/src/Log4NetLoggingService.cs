/*
 * Supplies loggers by passing each type to Log4NetWrapper, which returns a new Logger.
 */
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core;

public class Log4NetLoggingService : ILoggingService
{
    public ILog GetLogger(Type type)
    {
        return Log4NetWrapper.GetLogger(type);
    }
}
