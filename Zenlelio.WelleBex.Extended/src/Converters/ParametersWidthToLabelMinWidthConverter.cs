/*
 * Computes a label minimum width from an ItemCollection and a base width. The result is the base
 * plus 12, plus 20 more when any item has a property named Icon holding a non-empty string.
 * Invalid inputs return UnsetValue so the binding falls back to its default.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Zenlelio.WelleBex.Extended.Converters;

public class ParametersWidthToLabelMinWidthConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null || values.Length < 2)
            return DependencyProperty.UnsetValue;

        if (values[1] == null || values[1] is not double)
            return DependencyProperty.UnsetValue;

        // Get the incoming control collection
        if (values[0] is not ItemCollection sourceCollection)
            return DependencyProperty.UnsetValue;

        // Currently, the label has a space of 12 pt
        var labelOffset = 12;
        // Check if any item in the list has a specified icon
        var minWidth = values[1] is double width ? width : 0;
        // The property is found by reflection on each item's runtime type; items without an Icon
        // property, or whose Icon is not a string, do not count. Example: base 80 with one item
        // whose Icon is "x" gives 80 + 20 + 12 = 112.
        if (sourceCollection.OfType<object>().Any(item => item.GetType().GetProperty("Icon") is { } iconProp &&
                                                          !string.IsNullOrEmpty(iconProp.GetValue(item) as string)))
        {
            minWidth += 20;
        }

        return minWidth + labelOffset;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
