using System;
using Zenlelio.Licensing.ActivationLibrary;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing
{
    /// <summary>
    /// Hands the activation library's log messages on to the installer's logger, named after the
    /// given type.
    /// </summary>
    public class LogHelper : Zenlelio.Licensing.ActivationLibrary.ILog
    {
        private readonly Core.ILog logger;

        public LogHelper(Type type)
        {
            // Falls back to log4net as LoggerFactory does, for a use before the container is set.
            logger = (ServiceLocator.TryGetInstance<ILoggingService>() ?? new Log4NetLoggingService()).GetLogger(type);
        }

        public void LogMessage(string message, LogType logType)
        {
            switch (logType)
            {
                case LogType.Debug:
                    logger.Debug(message);
                    break;
                case LogType.Error:
                    logger.Error(message);
                    break;
                default:
                    logger.Info(message);
                    break;
            }
        }
    }
}
