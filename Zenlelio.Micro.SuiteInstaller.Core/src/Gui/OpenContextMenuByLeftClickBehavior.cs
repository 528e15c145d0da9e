/*
 * Attached properties that make a Button open its ContextMenu on a left click. Setting Enabled to
 * true on a Button subscribes one shared static click handler, and setting it to false
 * unsubscribes it. On each click the handler reads the HorizontalOffset and VerticalOffset
 * attached to that button, 21 and 28 unless set, and opens the menu to the left of the button.
 * Enabled on anything other than a Button has no effect.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.SuiteInstaller.Core.Gui
{
    public class OpenContextMenuByLeftClickBehavior
    {
        /// <summary>
        /// Wiring happens in the change callback, which runs only when the value actually changes,
        /// so setting true twice does not subscribe twice and the default false subscribes nothing.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached(
                "Enabled",
                typeof(bool),
                typeof(OpenContextMenuByLeftClickBehavior),
                new PropertyMetadata(HandlePropertyChanged));

        /// <summary>
        /// Read at click time, so changing the offset later affects the next opening without
        /// re-enabling.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.RegisterAttached(
                "HorizontalOffset",
                typeof(double),
                typeof(OpenContextMenuByLeftClickBehavior),
                new PropertyMetadata(21d));

        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.RegisterAttached(
                "VerticalOffset",
                typeof(double),
                typeof(OpenContextMenuByLeftClickBehavior),
                new PropertyMetadata(28d));

        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        public static double GetHorizontalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(HorizontalOffsetProperty);
        }

        public static void SetHorizontalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(HorizontalOffsetProperty, value);
        }

        public static double GetVerticalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(VerticalOffsetProperty);
        }

        public static void SetVerticalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(VerticalOffsetProperty, value);
        }

        private static void HandlePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is Button button)
            {
                // NewValue is boxed, so Equals(true) compares the bool value rather than the
                // reference.
                if (args.NewValue.Equals(true))
                {
                    button.Click += HandleClick;
                }
                else
                {
                    button.Click -= HandleClick;
                }
            }
        }

        private static void HandleClick(object sender, RoutedEventArgs e)
        {
            // Buttons without a ContextMenu are ignored, so clicking them does nothing here.
            if (sender is Button button && button.ContextMenu != null)
            {
                // Placement, offsets and target are set before IsOpen so the menu is positioned
                // with these values when it opens; with the defaults it appears left of the
                // button, shifted 21 horizontally and 28 vertically.
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
                button.ContextMenu.HorizontalOffset = GetHorizontalOffset(button);
                button.ContextMenu.VerticalOffset = GetVerticalOffset(button);
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
                // Lets the menu close on an outside click or when it loses focus.
                button.ContextMenu.StaysOpen = false;
            }
        }
    }
}
