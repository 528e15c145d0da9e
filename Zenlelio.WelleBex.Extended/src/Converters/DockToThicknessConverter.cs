/*
 * Keeps one side of a Thickness, chosen by a Dock value, and zeroes the other three; the kept side
 * is the one opposite the docked edge. Fewer than two values, or values of the wrong types, give a
 * zero Thickness.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Zenlelio.WelleBex.Extended.Converters;

public class DockToThicknessConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values.Length < 2)
            return default(Thickness);
        if (values[0] is not Dock dock || values[1] is not Thickness thickness)
            return default(Thickness);
        // Example: Dock.Left with (1,2,3,4) gives (0,0,3,0), and Dock.Top gives (0,0,0,4).
        return new Thickness(
            dock == Dock.Right ? thickness.Left : 0,
            dock == Dock.Bottom ? thickness.Top : 0,
            dock == Dock.Left ? thickness.Right : 0,
            dock == Dock.Top ? thickness.Bottom : 0
        );
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
