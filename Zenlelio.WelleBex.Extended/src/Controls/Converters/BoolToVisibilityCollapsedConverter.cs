/*
 * Converts a bool, or a string holding one, to Visible or Collapsed and back, with the string
 * parameter "negate" inverting the mapping in both directions.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.WelleBex.Extended.Controls.Converters
{
    public sealed class BoolToVisibilityCollapsedConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            // An unset source yields Binding.DoNothing, leaving the target's current value in
            // place.
            if (value == DependencyProperty.UnsetValue)
            {
                return Binding.DoNothing;
            }

            bool boolVal = false;

            // Strings go through bool.TryParse, so "True" or "false" in any letter case work and
            // any other text counts as false.
            if (value != null && value.GetType() == typeof(string))
            {
                _ = bool.TryParse(value.ToString(), out boolVal);
            }
            else
            {
                // Null becomes false, so Collapsed.
                boolVal = value != null && (bool)value;
            }

            if (parameter is string paramStr && paramStr == "negate")
            {
                boolVal = !boolVal;
            }

            return boolVal ? Visibility.Visible : Visibility.Collapsed;
        }

        public object? ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            bool boolVal = false;

            // Hidden maps to false just like Collapsed.
            if ((Visibility)value! == Visibility.Visible)
            {
                boolVal = true;
            }

            if (parameter is string paramStr && paramStr == "negate")
            {
                boolVal = !boolVal;
            }

            return boolVal;
        }
    }
}
