using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

/// <summary>
/// Defines an event without payload.
/// Holds the subscribers and calls them when the event is published.
/// </summary>
[ExcludeFromCodeCoverage]
public class BusEvent : EventBase
{
    /// <summary>
    /// Subscribes a delegate to an event that will be published on the thread specified.
    /// </summary>
    /// <param name="action">Action to invoke when the event is published.</param>
    /// <param name="threadOption">Specifies on which thread to receive the delegate callback.</param>
    /// <returns>A <see cref="SubscriptionToken"/> used to unsubscribe from the event.</returns>
    public SubscriptionToken Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread)
    {
        // Passes false, so by default the event does not keep the action's target alive.
        return Subscribe(action, threadOption, false);
    }

    /// <summary>
    /// Subscribes a delegate to an event.
    /// </summary>
    /// <param name="action">Action to invoke when the event is published.</param>
    /// <param name="keepSubscriberReferenceAlive">When <see langword="true"/> the <see cref="BusEvent"/> keeps a reference to the action instance, preventing it from being garbage collected. Defaults to <see langword="false"/>.</param>
    /// <returns>A <see cref="SubscriptionToken"/> used to unsubscribe from the event.</returns>
    public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive)
    {
        return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
    }

    /// <summary>
    /// Publishes the event.
    /// </summary>
    public virtual void Publish()
    {
        InternalPublish();
    }

    /// <summary>
    /// Unsubscribe a subscriber from this event.
    /// </summary>
    /// <param name="subscriber">Previously subscribed <see cref="Action"/>.</param>
    public virtual void Unsubscribe(Action subscriber)
    {
        // Locks the same list that Contains and subscribing use, so removal cannot interleave with
        // them.
        lock (this.Subscriptions)
        {
            // Only the first match is removed. An action subscribed twice needs two Unsubscribe
            // calls.
            var actionToRemove = this.Subscriptions.Cast<EventSubscription>()
                .FirstOrDefault(evt => evt.Action == subscriber);
            if (actionToRemove != null)
            {
                this.Subscriptions.Remove(actionToRemove);
            }
        }
    }

    /// <summary>
    /// Determines if a subscriber is already subscribed to the event.
    /// </summary>
    /// <param name="subscriber">The <see cref="Action"/> to evaluate.</param>
    /// <returns>
    /// <see langword="true"/> if the <see cref="Action"/> is already subscribed; <see langword="false"/> otherwise.
    /// </returns>
    public virtual bool Contains(Action subscriber)
    {
        IEventSubscription? subscription;
        lock (this.Subscriptions)
        {
            subscription = this.Subscriptions.Cast<EventSubscription>()
                .FirstOrDefault(evt => evt.Action == subscriber);
        }

        return subscription != null;
    }

    protected virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
    {
        IDelegateReference actionReference = new DelegateReference(action, keepSubscriberReferenceAlive);
        // UIThread requires the SynchronizationContext captured when the EventBus was created, and
        // throws if there was none. Unknown options fall back to the publisher thread.
        var subscription = threadOption switch
        {
            ThreadOption.PublisherThread => new EventSubscription(actionReference),
            ThreadOption.BackgroundThread => new BackgroundEventSubscription(actionReference),
            ThreadOption.UIThread => this.SynchronizationContext == null ? throw new InvalidOperationException("EventAggregator not constructed on UI thread") : new DispatcherEventSubscription(actionReference, this.SynchronizationContext),
            _ => new EventSubscription(actionReference)
        };

        return this.InternalSubscribe(subscription);
    }
}
