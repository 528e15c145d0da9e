/*
 * One-way converter that uppercases the string form of a bound value with the current UI culture's
 * casing rules; null stays null, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zenlelio.WelleBex.Extended.Converters;

public sealed class TextToUpperCaseConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value?.ToString()?.ToUpper(CultureInfo.CurrentUICulture);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException("This method should never be called.");
    }
}
