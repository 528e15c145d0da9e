/*
 * Sums the width taken by the parts beside a value. It adds 20 for a non-empty icon string, the
 * measured unit width when a unit text is present, and, with five or more values, a secondary unit
 * width plus a gap of 9, then a fixed 12. Each unit width is capped at 120.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.WelleBex.Extended.Converters;

public class ParametersWidthToMaxWidthConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null || values.Length < 2)
            return DependencyProperty.UnsetValue;

        var iconOffset = !string.IsNullOrEmpty(values[0] as string) ? 20 : 0;
        var hasUnit = !string.IsNullOrEmpty(values[1]?.ToString());
        // A non-empty unit text requires its measured width as a double at index 2; otherwise the
        // result is UnsetValue.
        if (hasUnit && (values[2] == null || values[2] is not double))
            return DependencyProperty.UnsetValue;

        var unitOffset = hasUnit ? values[2] is double unitWidth ? unitWidth : 0 : 0;
        var valueOffset = 0.0;
        var secUnitOffset = 0.0;
        if (values.Length >= 5)
        {
            var hasSecondaryUnit = !string.IsNullOrEmpty(values[3]?.ToString());

            if (hasSecondaryUnit && (values[4] == null || values[4] is not double))
                return DependencyProperty.UnsetValue;

            secUnitOffset = hasSecondaryUnit ? values[4] is double secUnitWidth ? secUnitWidth : 0 : 0;
            // The gap of 9 is added only when the secondary unit has a positive width.
            valueOffset = secUnitOffset > 0 ? 9 : 0;
        }

        // Clamp the widths from unit and secUnit to the threshold 120.
        unitOffset = Math.Min(unitOffset, 120);
        secUnitOffset = Math.Min(secUnitOffset, 120);

        // Currently, the label, value area and unit have a space of 12 pt
        var fixedOffset = 12;

        // Example: icon set, unit width 150 and secondary width 30 give 20 + 120 + 30 + 9 + 12 =
        // 191.
        return iconOffset + unitOffset + secUnitOffset + valueOffset + fixedOffset;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
