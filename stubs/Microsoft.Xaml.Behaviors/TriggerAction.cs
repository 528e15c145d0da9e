// Stand-in for TriggerAction<T> of the Microsoft.Xaml.Behaviors.Wpf package (not served here):
// only what 007's AlternativeDropdownComboBoxTogglePropertyAction uses. The triggers that attach
// an action to its element and fire it are the package's engine and are not rebuilt, so nothing
// here attaches or runs the action.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// An action that runs on an element of type <typeparamref name="T"/> when a trigger fires.
    /// </summary>
    public abstract class TriggerAction<T> : DependencyObject where T : DependencyObject
    {
        /// <summary>
        /// Gets the element the action is attached to; null, as no trigger attaches it here.
        /// </summary>
        protected T AssociatedObject { get; }

        /// <summary>
        /// Does the action's work.
        /// </summary>
        protected abstract void Invoke(object parameter);
    }
}
