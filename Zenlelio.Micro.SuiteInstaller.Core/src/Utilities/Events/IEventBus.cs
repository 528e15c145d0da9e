namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events
{
    /// <summary>
    /// Interface with the functions related to event system implementation. 
    /// </summary>
    public interface IEventBus
    {
        /// <summary>
        /// Gets a new instance of an specific event. If the instance does not already
        /// exist, it is created and added to a list of events.
        /// </summary>
        /// <typeparam name="TEvent">The type of event to get.</typeparam>
        /// <returns>An instance of an event object of the specified type.</returns>
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();        
    }
}
