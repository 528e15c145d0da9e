using System;
using System.Threading;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

using Action = System.Action;

/// <summary>
/// Represents a dispatcher event subscription.
/// </summary>
/// <remarks>
/// This class is the same as <see cref="EventSubscription"/>, except it invokes the 
/// action using a <see cref="SynchronizationContext"/> instance.
/// </remarks>
public class DispatcherEventSubscription : EventSubscription
{
    private readonly SynchronizationContext syncContext;

    /// <summary>
    /// Initializes an instance of the <see cref="DispatcherEventSubscription"/> class.
    /// </summary>
    /// <param name="actionReference"><see cref="IDelegateReference"/> to the <see cref="Action"/> to invoke when the <see cref="EventBase"/> is published.</param>
    /// <param name="context">The synchronization context.</param>
    public DispatcherEventSubscription(IDelegateReference actionReference, SynchronizationContext context)
        : base(actionReference)
    {
        this.syncContext = context;
    }

    /// <summary>
    /// Invokes the action using the current <see cref="SynchronizationContext"/>.
    /// </summary>
    /// <param name="action">The action to execute.</param>
    protected override void InvokeAction(Action action)
    {
        // Post queues the call and returns at once. The handler later runs on the context's
        // thread, and its exceptions surface there, not in the publisher.
        this.syncContext.Post(_ => action(), null);
    }
}

/// <summary>
/// Represents an asynchronous subscription, where the delegates are invoked on the dispatcher thread.
/// </summary>
/// <typeparam name="TPayload">Type of the message to be sent to the subscribers.</typeparam>
/// <remarks>
/// The <see cref="BusEvent{TPayload}"/> class uses this type when a Subscribe method is invoked with <see cref="ThreadOption"/>.UIThread as
/// argument.
/// This class is the same as <see cref="EventSubscription{TPayload}"/>, except it invokes the action on the dispatcher thread.
/// </remarks>
public class DispatcherEventSubscription<TPayload> : EventSubscription<TPayload>
{
    private readonly SynchronizationContext syncContext;

    /// <summary>
    /// Initializes a new instance of the <see cref="DispatcherEventSubscription{TPayload}"/> class.
    /// </summary>
    /// <param name="actionReference"> The reference of the <see cref="Action"/> to invoke when
    /// the <see cref="EventBase"/> is published.</param>
    /// <param name="filterReference">The reference of the <see cref="Action"/> to evaluate when
    /// the <see cref="EventBase"/> is published to determine if the subscriber should be invoked.</param>
    /// <param name="context">The synchronization context.</param>
    public DispatcherEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference, SynchronizationContext context)
        : base(actionReference, filterReference)
    {
        this.syncContext = context;
    }

    /// <summary>
    /// Invokes the <see cref="Action"/> asynchronously using the current <see cref="SynchronizationContext"/>.
    /// </summary>
    /// <param name="action">The action to be invoked.</param>
    /// <param name="argument">The argument to use when invoking the action. </param>
    protected override void InvokeAction(Action<TPayload> action, TPayload argument)
    {
        // The payload travels as the Post state object and is cast back. Value-type payloads are
        // boxed and unboxed on the way.
        this.syncContext.Post(o => action((TPayload)o), argument);
    }
}
