/*
 * Hands out one shared event instance per event type, creating it on first request under a lock
 * and handing it the synchronization context captured when the bus was built.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

public class EventBus : IEventBus
{
    private readonly Dictionary<Type, EventBase> events = new();
    /// <summary>
    /// Captured on the thread that constructs the bus; if it is null, any UIThread subscription on
    /// the bus's events throws.
    /// </summary>
    private readonly SynchronizationContext? syncContext = SynchronizationContext.Current;

    public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
    {
        lock (events)
        {
            if (!events.TryGetValue(typeof(TEvent), out var existingEvent))
            {
                existingEvent = new TEvent();
                existingEvent.SynchronizationContext = syncContext;
                events[typeof(TEvent)] = existingEvent;
            }

            return (TEvent)existingEvent;
        }
    }
}
