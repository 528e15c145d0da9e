/*
 * Shows an element when the bound enum value's name matches the parameter and otherwise hides it.
 * Hidden keeps the element's layout space. The parameter may be an enum value or a string of names
 * separated by '|'. Names are compared ordinally and ignore case. Reverse conversion is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace Zenlelio.Micro.SuiteInstaller.Core.Converters;

public sealed class EnumMatchToOtherwiseOnlyHiddenConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return MatchesEnum(value, parameter)
            ? Visibility.Visible
            : Visibility.Hidden;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    internal static bool MatchesEnum(object value, object parameter)
    {
        // Null and non-enum values never match, so they are always hidden.
        if (value is not Enum enumValue)
        {
            return false;
        }

        string enumString = enumValue.ToString();
        string parameterString = parameter is Enum ? parameter.ToString() : parameter as string;

        if (!string.IsNullOrEmpty(parameterString))
        {
            // For example, value Status.Done with parameter "ready|done" splits into "ready" and
            // "done". The second part matches, so the result is Visible.
            string[] parameters = parameterString.Split('|');

            foreach (string param in parameters)
            {
                if (enumString.Equals(param, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Maps a true flag back to the enum named by the parameter: an enum parameter is returned as
    /// is, and a string is parsed with Enum.Parse, which throws for an unknown name. A false flag,
    /// or a missing or empty parameter, gives Binding.DoNothing, which leaves the binding source
    /// unchanged.
    /// </summary>
    internal static object TryGetEnum(bool value, Type targetType, object parameter)
    {
        if (parameter is Enum && value)
        {
            return parameter;
        }

        if (parameter is string paramString && !string.IsNullOrEmpty(paramString))
        {
            if (Enum.Parse(targetType, paramString) is Enum result && value)
            {
                return result;
            }
        }

        return Binding.DoNothing;
    }
}
