/*
 * Negates a bound nullable boolean in both directions. Convert maps null to true and throws on a
 * non-boolean value. ConvertBack gives null for null or non-boolean input, because negating a null
 * bool? stays null.
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace Zenlelio.Micro.SuiteInstaller.Core.Converters;

public class BooleanInverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var nullableBool = (bool?)value;
        return (!nullableBool).GetValueOrDefault(true);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var nullableBool = value as bool?;
        return !nullableBool;
    }
}
