using System;
using System.Reflection;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

/// <summary>
/// Holds a delegate either strongly or through a weak reference to its target, so that a
/// subscription does not keep its subscriber alive.
/// </summary>
public class DelegateReference : IDelegateReference
{
    private readonly Delegate? strongDelegate;
    private readonly WeakReference? weakTarget;
    private readonly MethodInfo method;
    private readonly Type delegateType;

    public DelegateReference(Delegate @delegate, bool keepReferenceAlive)
    {
        method = @delegate.Method;
        delegateType = @delegate.GetType();
        if (keepReferenceAlive || @delegate.Target == null)
        {
            // A static method has no target to lose, so it is kept as it is.
            strongDelegate = @delegate;
        }
        else
        {
            weakTarget = new WeakReference(@delegate.Target);
        }
    }

    /// <summary>
    /// The delegate, or null once its target was collected.
    /// </summary>
    public Delegate Target
    {
        get
        {
            if (strongDelegate != null)
            {
                return strongDelegate;
            }

            object? target = weakTarget!.Target;
            return target == null ? null : Delegate.CreateDelegate(delegateType, target, method);
        }
    }
}
