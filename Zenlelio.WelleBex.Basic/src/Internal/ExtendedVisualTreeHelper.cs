using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Zenlelio.WelleBex.Basic.Internal
{
    /// <summary>
    /// Walks up the element tree from an element.
    /// </summary>
    public static class ExtendedVisualTreeHelper
    {
        /// <summary>
        /// Returns the nearest parent that is an instance of <paramref name="type"/> (derived types
        /// included), or null when there is none; with <paramref name="includeSelf"/> the element
        /// itself is tested first.
        /// </summary>
        public static DependencyObject? FindVisualParent(DependencyObject element, Type type, bool includeSelf)
        {
            var current = includeSelf ? element : GetParent(element);
            while (current != null && !type.IsInstanceOfType(current))
            {
                current = GetParent(current);
            }
            return current;
        }

        /// <summary>
        /// Visuals follow the visual tree; content elements such as a Run inside a TextBlock have
        /// no visual parent and follow the logical tree.
        /// </summary>
        private static DependencyObject? GetParent(DependencyObject element)
        {
            return element is Visual or Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
        }
    }
}
