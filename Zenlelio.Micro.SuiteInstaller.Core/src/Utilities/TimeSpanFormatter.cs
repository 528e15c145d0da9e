/*
 * Turns a TimeSpan into localized words built from resource strings, choosing singular or plural
 * per part and leaving a trailing space after each part.
 */
using System.Text;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities;

/// <summary>
/// This class formats a <see cref="TimeSpan"/> into human readable string.
/// Example "1 hour 20 minutes".
/// </summary>
internal static class TimeSpanFormatter
{
    public static string ToReadableTime(this TimeSpan span)
    {
        if (span.TotalSeconds < 1)
        {
            return string.Empty;
        }

        if (span.TotalMinutes < 1)
        {
            // Seconds are rounded, so 59.6 seconds still lands here and gives 60 with the plural
            // text.
            return FormatPart((int)Math.Round(span.TotalSeconds), StringResources.Second, StringResources.Seconds);
        }

        var result = new StringBuilder();
        var days = FormatPart(span.Days, StringResources.Day, StringResources.Days);
        if (days.Length > 0)
        {
            result.Append(days);
        }

        var hours = FormatPart(span.Hours, StringResources.Hour, StringResources.Hours);
        if (hours.Length > 0)
        {
            result.Append(hours);
        }

        // Below one hour, minutes come from the rounded total, so 90 seconds gives 2 because
        // Math.Round rounds halves to even. From one hour on, leftover seconds are dropped, so
        // 1:20:40 shows one hour and 20 minutes.
        var minutes = FormatPart(span.TotalMinutes < 60 ? (int)Math.Round(span.TotalMinutes) : span.Minutes, StringResources.Minute, StringResources.Minutes);
        if (minutes.Length > 0)
        {
            result.Append(minutes);
        }

        return result.ToString();
    }

    private static string FormatPart(int part, string singularText, string pluralText)
    {
        if (part <= 0)
        {
            return string.Empty;
        }

        var text = part == 1 ? singularText : pluralText;

        return $"{part} {text} ";
    }
}
