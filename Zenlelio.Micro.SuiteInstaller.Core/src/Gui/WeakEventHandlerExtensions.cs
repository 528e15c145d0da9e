using System.Reflection;

namespace Zenlelio.Micro.SuiteInstaller.Core.Gui;

/// <summary>
/// Event handlers that do not keep their target alive.
/// </summary>
public static class WeakEventHandlerExtensions
{
    /// <summary>
    /// Returns a handler holding the original handler's target only weakly. Once the target was
    /// collected, the next event calls unregister with the returned handler, so it can be removed
    /// from the event.
    /// </summary>
    public static EventHandler<TArgs> MakeWeak<TArgs>(this EventHandler<TArgs> handler, Action<EventHandler<TArgs>> unregister)
        where TArgs : EventArgs
    {
        if (handler.Target == null)
        {
            // A static handler has no target to keep alive.
            return handler;
        }

        var targetReference = new WeakReference(handler.Target);
        MethodInfo method = handler.Method;
        EventHandler<TArgs>? weakHandler = null;
        weakHandler = (sender, eventArgs) =>
        {
            object? target = targetReference.Target;
            if (target == null)
            {
                unregister(weakHandler!);
                return;
            }

            var strongHandler = (EventHandler<TArgs>)Delegate.CreateDelegate(typeof(EventHandler<TArgs>), target, method);
            strongHandler(sender, eventArgs);
        };

        return weakHandler;
    }
}
