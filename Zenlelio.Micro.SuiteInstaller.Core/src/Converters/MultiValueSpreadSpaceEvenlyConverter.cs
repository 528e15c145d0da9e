/*
 * Computes a width from several doubles. The first value is the total and the second is the space
 * already consumed. Each later value is subtracted from the total. Half of the remainder is the
 * base, and the result is twice the base minus the consumed space, but never less than the base.
 * Entries that are not doubles count as zero.
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace Zenlelio.Micro.SuiteInstaller.Core.Converters;

public class MultiValueSpreadSpaceEvenlyConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        var sum = 0.0;

        if (values.Length != 0)
        {
            if (values[0] is double v)
            {
                sum = v;
            }
        }

        var alreadyConsumed = 0.0;

        if (values.Length > 1)
        {
            if (values[1] is double
                and var d)
            {
                alreadyConsumed = d;
            }
        }

        var restSum = sum;
        for (int i = 2; i < values.Length; i++)
        {
            if (values[i] is double
                and var d)
            {
                restSum -= d;
            }
        }

        var withSpaces = restSum / 2.0;

        // For example, total 300, consumed 40 and one other value of 100 give a base of 100 and
        // max(160, 100) = 160. With consumed 150 it gives max(50, 100) = 100.
        return Math.Max(withSpaces + (withSpaces - alreadyConsumed), withSpaces);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
