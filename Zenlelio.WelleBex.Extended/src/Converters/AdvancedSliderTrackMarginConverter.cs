/*
 * Computes a symmetric margin that centres a thumb-sized area inside a track. The margin on each
 * side is half the difference between the two bound widths, placed left/right or top/bottom
 * depending on an orientation parsed from the converter parameter. Inputs that are missing,
 * non-numeric, NaN or infinite count as zero.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Zenlelio.WelleBex.Extended.Converters;

public sealed class AdvancedSliderTrackMarginConverter : IMultiValueConverter
{
    public object? Convert(object?[]? values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Value: [Track.ActualWidth, Thumb.ActualWidth]
        var trackValue = GetDouble(values, 0);
        var thumbValue = GetDouble(values, 1);

        // Example: track 200 and thumb 20 give 100 - 10 = 90 on each side; Max turns a thumb wider
        // than the track into 0 instead of a negative Thickness.
        var offset = Math.Max(0, trackValue / 2 - thumbValue / 2);

        // Horizontal is used when the parameter is null, not a string, or not an Orientation name.
        var orientation = Orientation.Horizontal;
        // parameter is optional so may be null, but if it is set it has to be parseable
        if (parameter is string paramStr && Enum.TryParse(paramStr, ignoreCase: true, result: out Orientation parsedOrientation))
            orientation = parsedOrientation;

        // Return margin - [left/top, right/bottom]
        return orientation == Orientation.Vertical
            ? new Thickness(0, offset, 0, offset)
            : new Thickness(offset, 0, offset, 0);
    }

    public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static double GetDouble(object?[]? values, int index)
    {
        if (values.Length <= index || values[index] == null)
            return 0;

        // Only double, float and int are read; any other boxed type, such as decimal, counts as 0.
        return values[index] switch
        {
            double d => double.IsNaN(d) || double.IsInfinity(d) ? 0 : d,
            float f => f,
            int i => i,
            _ => 0
        };
    }
}
