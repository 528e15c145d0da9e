using System;
using System.Threading.Tasks;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

using Action = System.Action;

/// <summary>
/// Represents a Background event subscription.
/// </summary>
/// <remarks>
/// This class is the same as <see cref="EventSubscription"/>, except it
/// invokes the action on the CLR ThreadPool thread.
/// </remarks>
public class BackgroundEventSubscription : EventSubscription
{
    /// <summary>
    /// Initializes an instance of the <see cref="BackgroundEventSubscription"/> class.
    /// </summary>
    /// <param name="actionReference"><see cref="IDelegateReference"/> to the <see cref="Action"/> to invoke when the <see cref="EventBase"/> is published.</param>
    public BackgroundEventSubscription(IDelegateReference actionReference)
        : base(actionReference)
    {
    }

    /// <summary>
    /// Fire-and-forget: Publish returns before the handler runs. Exceptions stay in the discarded
    /// task and never reach the publisher.
    /// </summary>
    protected override void InvokeAction(Action action)
    {
        _ = Task.Run(action);
    }
}

/// <summary>
/// <para>Represents a <see cref="BackgroundEventSubscription{TPayload}"/> asynchronous subscription, where the delegates are invoked on a background ThreadPool thread.</para>
/// <para>The <see cref="BusEvent{TPayload}"/> class uses this type when a Subscribe method is invoked with <see cref="ThreadOption"/> .BackgroundThread as argument.</para>
/// <para>This class is the same as <see cref="EventSubscription"/>, except it invokes the action on the CLR ThreadPool thread.</para>
/// </summary>
/// <typeparam name="TPayload"></typeparam>
public class BackgroundEventSubscription<TPayload> : EventSubscription<TPayload>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BackgroundEventSubscription{TPayload}"/> class.
    /// </summary>
    /// <param name="actionReference"><see cref="IDelegateReference"/> to the <see cref="Action"/> to invoke when the <see cref="BusEvent{TPayload}"/> is published.</param>
    /// <param name="filterReference"><see cref="IDelegateReference"/> to the <see cref="Action"/> to evaluate when the <see cref="EventBase"/> is published to determine if the subscriber should be invoked.</param>
    public BackgroundEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
        : base(actionReference, filterReference)
    {
    }

    /// <summary>
    /// Invokes the <see cref="Action"/> asynchronously using the CLR thread pool.
    /// </summary>
    /// <param name="action"><see cref="Action"/> to be invoked.</param>
    /// <param name="argument">Payload to be passed to <see cref="Action"/> during invocation.</param>
    protected override void InvokeAction(Action<TPayload> action, TPayload argument)
    {
        // The payload is captured by reference. A mutable payload changed by the publisher after
        // Publish may be seen changed by the handler. Exceptions stay in the unobserved task.
        Task.Run(() => { action(argument); });
    }
}
