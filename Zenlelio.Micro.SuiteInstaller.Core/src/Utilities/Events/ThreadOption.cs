namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events
{
    /// <summary>
    /// Specifies on which thread a given subscriber should receive its event notification.
    /// </summary>
    public enum ThreadOption
    {
        /// <summary>
        /// Subscriber should receive the event notification on the same thread as the publisher. 
        /// </summary>
        PublisherThread,

        /// <summary>
        /// Subscriber should receive the event notification on the UI thread.
        /// </summary>
        UIThread,
        
        /// <summary>
        /// Subscriber should receive the event notification on the background thread.
        /// </summary>
        BackgroundThread
    }
}
