namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// Log type for the log file.
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// The type debug log.
        /// </summary>
        Debug,

        /// <summary>
        /// The type info log.
        /// </summary>
        Info,

        /// <summary>
        /// The type error log.
        /// </summary>
        Error
    }
}
