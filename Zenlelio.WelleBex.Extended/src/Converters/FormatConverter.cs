using System;
using System.Globalization;
using System.Windows.Data;

using MC = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;

namespace Zenlelio.WelleBex.Extended.Converters;

/// <summary>
/// This converter formats a given value based on a given format string. 
/// The format string is provided as the second binding value in the usual format of a format string (i.e. "{0:#0.0}).  If this is ommitted the standard .ToString is invoked.
/// </summary>
public class FormatConverter : IMultiValueConverter
{
    /// <summary>
    /// Convert a given value to another value.
    /// </summary>
    /// <param name="values">The value to format and the format string</param>
    /// <param name="targetType">TargetType</param>
    /// <param name="parameter">Not used</param>
    /// <param name="culture">Culture</param>
    /// <returns>The formatted text result</returns>
    [MC("Globalization", "CA1305: Specify IFormatProvider", Justification = "The specified culture info are already handled in code")]
    [MC("Style", "IDE0060:Remove unused parameter", Justification = "Standard Parameter")]
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Fewer than two values gives an empty string instead of throwing.
        if (values == null || values.Length < 2)
        {
            return string.Empty;
        }

        object value = values[0];
        var format = values[1] as string;

        // Without a format, formattable values still respect the binding culture.
        if (string.IsNullOrEmpty(format))
        {
            // No specific format requested, return standard culture ToString representation
            if (value is IFormattable formattable)
                return formattable.ToString(null, culture);
            return value?.ToString() ?? string.Empty;
        }

        // The invariant culture usually means the binding set none, so the current culture is used
        // for text display instead.
        var uiCulture = culture;
        if (uiCulture is null || Equals(uiCulture, CultureInfo.InvariantCulture))
            uiCulture = CultureInfo.CurrentCulture;

        var variableCulture = CultureInfo.CurrentCulture;

        try
        {
            if (value is IFormattable formattableValue)
            {
                // The format is a composite string such as "{0:#0.0}", not a bare specifier.
                return string.Format(variableCulture, format, formattableValue);
            }

            if (value is string strValue)
            {
                // Numeric strings are parsed so numeric format specifiers apply to them. A double
                // is tried first, so the int branch is seldom reached.
                if (double.TryParse(strValue, NumberStyles.Any, variableCulture, out var dblVal))
                {
                    return string.Format(variableCulture, format, dblVal);
                }

                if (int.TryParse(strValue, NumberStyles.Any, variableCulture, out var intVal))
                {
                    return string.Format(variableCulture, format, intVal);
                }

                return string.Format(uiCulture, format, strValue);
            }

            return string.Format(uiCulture, format, value);
        }
        catch
        {
            return value?.ToString() ?? string.Empty;
        }
    }

    /// <summary>
    /// ConvertBack (Not Implemented)
    /// </summary>
    /// <param name="value">Not Implemented</param>
    /// <param name="targetTypes">Not Implemented</param>
    /// <param name="parameter">Not Implemented</param>
    /// <param name="culture">Not Implemented</param>
    /// <returns>Not Implemented</returns>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
