namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// Log values for the log file.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        /// <param name="logType">Log type.</param>
        void LogMessage(string message, LogType logType);
    }
}
