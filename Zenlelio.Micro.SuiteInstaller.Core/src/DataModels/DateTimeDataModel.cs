/*
 * Parses a date string with the invariant culture; a failed parse gives a zero-tick DateTime and
 * sets IsValid to false instead of throwing.
 */
using System;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

public class DateTimeDataModel
{
    public DateTimeDataModel(string dateTimeString)
    {
        try
        {
            // For a null string, Convert.ToDateTime returns year 1 without throwing, so a null
            // input leaves IsValid true.
            DateTime = Convert.ToDateTime(dateTimeString, System.Globalization.CultureInfo.InvariantCulture);
            IsValid = true;
        }
        catch
        {
            DateTime = new DateTime(0);
            IsValid = false;
        }
    }

    public DateTime DateTime { get; }
    public bool IsValid { get; }

    public override string ToString()
    {
        return $"{DateTime.ToString("O")} (IsValid: {IsValid})";
    }
}
