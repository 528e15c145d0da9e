using System;
using System.Globalization;
using Zenlelio.Licensing.EnforcementNet;

namespace Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing
{
    /// <summary>
    /// Class to hold Thales license feature info
    /// </summary>
    public class ThalesLicenseFeature
    {
        /// <summary>
        /// Plain settable properties; nothing here checks that the values agree with one another.
        /// </summary>
        public string Name { get; set; }
        public Version Version { get; set; }
        public string StartDate { get; set; }
        public string LicenseMode { get; set; }
        public string ExpiryDate { get; set; }
        public int Consumed { get; set; }
        public int NumLicenses { get; set; }
        public string ActivationId { get; set; }

        /// <summary>
        /// Converts a string to a DateTime.
        /// </summary>
        /// <param name="dateString"> Valid culture invariant string for a date. </param>
        /// <returns> Converted DateTime, or DateTime.MaxValue on exception. </returns>
        private static DateTime ConvertStringToDateTime(string dateString)
        {
            // A null or empty string maps to DateTime.MaxValue, so a missing date sorts after
            // every real date and never reads as expired.
            if (string.IsNullOrEmpty(dateString))
            {
                return DateTime.MaxValue; // Sentinel value for missing date
            }

            try
            {
                // Invariant culture makes parsing the same on every machine, whatever the user's
                // regional settings.
                return Convert.ToDateTime(dateString, CultureInfo.InvariantCulture);
            }
            catch
            {
                // Any parse failure gets the same MaxValue result as a missing date, so callers
                // cannot tell the two apart.
                return DateTime.MaxValue; // Sentinel value for invalid date
            }
        }
    }
}
