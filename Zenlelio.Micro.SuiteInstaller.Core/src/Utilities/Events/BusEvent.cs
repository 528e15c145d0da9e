using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

using Action = System.Action;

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

/// <summary>
/// Defines an event with a payload.
/// Holds the subscribers and calls them with the payload when the event is published.
/// </summary>
/// <typeparam name="TPayload">Type of the message to be sent to the subscribers.</typeparam>
[ExcludeFromCodeCoverage]
public class BusEvent<TPayload> : EventBase
{
    /// <summary>
    /// Subscribes a delegate to an event.
    /// </summary>
    /// <param name="action">Action to invoke when the event is published.</param>
    /// <param name="filter">Filter to evaluate if the subscriber should receive the event.</param>
    /// <returns>A <see cref="SubscriptionToken"/> used to unsubscribe from the event.</returns>
    public SubscriptionToken Subscribe(Action<TPayload> action, Predicate<TPayload> filter)
    {
        // Passes false, so neither the action nor the filter is kept alive by the event.
        return this.Subscribe(action, ThreadOption.PublisherThread, false, filter);
    }

    /// <summary>
    /// Subscribes a delegate to an event.
    /// </summary>
    /// <param name="action">Action to invoke when the event is published.</param>
    /// <param name="threadOption">Specifies on which thread to receive the delegate callback.</param>
    /// <returns>A <see cref="SubscriptionToken"/> used to unsubscribe from the event.</returns>
    public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread)
    {
        return this.Subscribe(action, threadOption, false);
    }

    /// <summary>
    /// Subscribes a delegate to an event.
    /// </summary>
    /// <param name="action">Action to invoke when the event is published.</param>
    /// <param name="keepSubscriberReferenceAlive">When <see langword="true"/> the <see cref="BusEvent{TPayload}"/> keeps a reference to the action instance, preventing it from being garbage collected. Defaults to <see langword="false"/>.</param>
    /// <returns>A <see cref="SubscriptionToken"/> used to unsubscribe from the event.</returns>
    public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
    {
        // Receives every payload, because the four-argument overload substitutes an always-true
        // filter.
        return this.Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
    }

    /// <summary>
    /// Subscribes a delegate to an event.
    /// </summary>
    /// <param name="action">Action to invoke when the event is published.</param>
    /// <param name="threadOption">Specifies on which thread to receive the delegate callback.</param>
    /// <param name="keepSubscriberReferenceAlive">When <see langword="true"/> the <see cref="BusEvent{TPayload}"/> keeps a reference to the action instance, preventing it from being garbage collected. Defaults to <see langword="false"/>.</param>
    /// <param name="filter">Filter to evaluate if the subscriber should receive the event.</param>
    /// <returns>A <see cref="SubscriptionToken"/> used to unsubscribe from the event.</returns>
    public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload>? filter = null)
    {
        IDelegateReference actionReference = new DelegateReference(action, keepSubscriberReferenceAlive);
        // The default always-true filter is held strongly. Nothing else references this lambda, so
        // a weak reference would let it be collected and the subscription would stop receiving
        // payloads.
        IDelegateReference filterReference = filter != null ? new DelegateReference(filter, keepSubscriberReferenceAlive) : new DelegateReference(new Predicate<TPayload>(_ => true), true);

        // UIThread subscriptions throw unless the EventBus was created where a
        // SynchronizationContext was current. Unrecognised options behave like PublisherThread.
        EventSubscription<TPayload>? subscription = threadOption switch
        {
            ThreadOption.PublisherThread => new EventSubscription<TPayload>(actionReference, filterReference),
            ThreadOption.BackgroundThread => new BackgroundEventSubscription<TPayload>(actionReference, filterReference),
            ThreadOption.UIThread => this.SynchronizationContext == null ? throw new InvalidOperationException("EventAggregator not constructed on UI thread") : new DispatcherEventSubscription<TPayload>(actionReference, filterReference, this.SynchronizationContext),
            _ => new EventSubscription<TPayload>(actionReference, filterReference)
        };

        return this.InternalSubscribe(subscription);
    }

    /// <summary>
    /// Publishes the event.
    /// </summary>
    /// <param name="payload">Event object.</param>
    public void Publish(TPayload payload)
    {
        this.InternalPublish(payload);
    }

    /// <summary>
    /// Unsubscribe a subscriber from this event.
    /// </summary>
    /// <param name="subscriber">Previously subscribed <see cref="Action{T}"/> with <typeparamref name="TPayload"/> type.</param>
    public void Unsubscribe(Action<TPayload> subscriber)
    {
        // The lock is on the subscription list itself, shared with Contains and subscribing, so
        // removal is atomic with respect to them.
        lock (this.Subscriptions)
        {
            // Cast assumes every entry is an EventSubscription<TPayload>, which holds for entries
            // added through this class. Only the first match is removed.
            var actionToRemove = this.Subscriptions.Cast<EventSubscription<TPayload>>()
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
    /// <param name="subscriber">The <see cref="Action{TPayload}"/> to evaluate.</param>
    /// <returns>
    /// <see langword="true"/> if the <see cref="Action{TPayload}"/> is already subscribed; <see langword="false"/> otherwise.
    /// </returns>
    public bool Contains(Action<TPayload> subscriber)
    {
        IEventSubscription? subscription;

        lock (this.Subscriptions)
        {
            // Matches by delegate equality, so a new lambda with the same body is not found.
            subscription = this.Subscriptions.Cast<EventSubscription<TPayload>>()
                .FirstOrDefault(evt => evt.Action == subscriber);
        }

        return subscription != null;
    }
}
