using System;
using System.Threading;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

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
