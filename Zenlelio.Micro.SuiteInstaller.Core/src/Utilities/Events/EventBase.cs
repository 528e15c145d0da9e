using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

/// <summary>
/// Base of the bus events: holds the subscriptions and runs them when the event is published.
/// </summary>
public abstract class EventBase
{
    private readonly List<IEventSubscription> subscriptions = new();

    /// <summary>
    /// Set by the EventBus; UIThread subscriptions post their calls to it.
    /// </summary>
    public SynchronizationContext? SynchronizationContext { get; set; }

    /// <summary>
    /// The subscriptions; callers lock on this collection while they read or change it.
    /// </summary>
    protected ICollection<IEventSubscription> Subscriptions => subscriptions;

    /// <summary>
    /// Removes the subscription that the token belongs to.
    /// </summary>
    public virtual void Unsubscribe(SubscriptionToken token)
    {
        lock (Subscriptions)
        {
            IEventSubscription? subscription = subscriptions.FirstOrDefault(s => s.SubscriptionToken == token);
            if (subscription != null)
            {
                subscriptions.Remove(subscription);
            }
        }
    }

    protected virtual SubscriptionToken InternalSubscribe(IEventSubscription eventSubscription)
    {
        eventSubscription.SubscriptionToken = new SubscriptionToken(Unsubscribe);
        lock (Subscriptions)
        {
            subscriptions.Add(eventSubscription);
        }

        return eventSubscription.SubscriptionToken;
    }

    /// <summary>
    /// Calls every live subscription with the arguments, in the order they subscribed.
    /// Subscriptions whose target was collected are dropped.
    /// </summary>
    protected virtual void InternalPublish(params object[] arguments)
    {
        var strategies = new List<Action<object[]>>();
        lock (Subscriptions)
        {
            foreach (IEventSubscription subscription in subscriptions.ToList())
            {
                Action<object[]>? strategy = subscription.GetExecutionStrategy();
                if (strategy == null)
                {
                    subscriptions.Remove(subscription);
                }
                else
                {
                    strategies.Add(strategy);
                }
            }
        }

        foreach (Action<object[]> strategy in strategies)
        {
            strategy(arguments);
        }
    }
}
