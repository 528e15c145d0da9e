// Stand-in for TriggerAction<T> of the Microsoft.Xaml.Behaviors.Wpf package (not served here):
// only what 007's AlternativeDropdownComboBoxTogglePropertyAction uses, plus the attach and invoke
// steps through which a trigger hands it its element and runs it.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// An action that runs on an element of type <typeparamref name="T"/> when a trigger fires.
    /// </summary>
    public abstract class TriggerAction<T> : DependencyObject where T : DependencyObject
    {
        /// <summary>
        /// Gets the element the action is attached to, or null while it is detached.
        /// </summary>
        protected T AssociatedObject { get; private set; }

        /// <summary>
        /// Attaches the action to an element; the element must be a <typeparamref name="T"/>.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject is not T associatedObject)
                throw new InvalidOperationException($"{GetType().Name} can only be attached to a {typeof(T).Name}.");
            AssociatedObject = associatedObject;
        }

        /// <summary>
        /// Detaches the action from its element.
        /// </summary>
        public void Detach() => AssociatedObject = null;

        /// <summary>
        /// Runs the action, as a trigger does when it fires.
        /// </summary>
        public void CallInvoke(object parameter) => Invoke(parameter);

        /// <summary>
        /// Does the action's work.
        /// </summary>
        protected abstract void Invoke(object parameter);
    }
}
