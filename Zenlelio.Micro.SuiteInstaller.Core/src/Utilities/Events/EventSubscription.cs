using System;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

using Action = System.Action;

/// <summary>
/// A subscription to an event without payload; the action runs on the publisher's thread.
/// </summary>
public class EventSubscription : IEventSubscription
{
    private readonly IDelegateReference actionReference;

    public EventSubscription(IDelegateReference actionReference)
    {
        this.actionReference = actionReference;
    }

    /// <summary>
    /// The subscribed action, or null once its target was collected.
    /// </summary>
    public Action? Action => (Action?)actionReference.Target;

    public SubscriptionToken SubscriptionToken { get; set; }

    /// <summary>
    /// Null when the action is gone, which tells the event to drop this subscription.
    /// </summary>
    public virtual Action<object[]>? GetExecutionStrategy()
    {
        Action? action = Action;
        if (action == null)
        {
            return null;
        }

        return _ => InvokeAction(action);
    }

    protected virtual void InvokeAction(Action action)
    {
        action();
    }
}

/// <summary>
/// A subscription to an event with payload; the action runs on the publisher's thread for each
/// payload its filter accepts.
/// </summary>
/// <typeparam name="TPayload">Type of the payload.</typeparam>
public class EventSubscription<TPayload> : IEventSubscription
{
    private readonly IDelegateReference actionReference;
    private readonly IDelegateReference filterReference;

    public EventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
    {
        this.actionReference = actionReference;
        this.filterReference = filterReference;
    }

    public Action<TPayload>? Action => (Action<TPayload>?)actionReference.Target;

    public Predicate<TPayload>? Filter => (Predicate<TPayload>?)filterReference.Target;

    public SubscriptionToken SubscriptionToken { get; set; }

    /// <summary>
    /// Null when the action or the filter is gone, which tells the event to drop this
    /// subscription.
    /// </summary>
    public virtual Action<object[]>? GetExecutionStrategy()
    {
        Action<TPayload>? action = Action;
        Predicate<TPayload>? filter = Filter;
        if (action == null || filter == null)
        {
            return null;
        }

        return arguments =>
        {
            TPayload argument = arguments != null && arguments.Length > 0 && arguments[0] != null ? (TPayload)arguments[0] : default!;
            if (filter(argument))
            {
                InvokeAction(action, argument);
            }
        };
    }

    protected virtual void InvokeAction(Action<TPayload> action, TPayload argument)
    {
        action(argument);
    }
}
