/*
 * Formats a byte count as text with binary units: below 1024 it prints the plain count with Bytes,
 * otherwise it picks the largest unit the size reaches and prints the value in that unit with one
 * decimal. Negative input yields an empty string, and the ulong overload casts to long and reuses
 * the same logic.
 */
using System;
using System.Globalization;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities
{
    public static class HumanReadableFileSizeConverter
    {
        /// <summary>
        /// Converts a length of bytes into a human readable form.
        /// </summary>
        /// <param name="size">A length of bytes.</param>
        /// <returns>A <see cref="String"/> represents a friendly form.</returns>
        public static string Readable(this long size)
        {
            if (size < 0)
            {
                return string.Empty;
            }

            const long unitOfStorage = 1024;
            const string unitOfStorageString = "B";

            string result;

            const long exabyte = unitOfStorage * unitOfStorage * unitOfStorage * unitOfStorage * unitOfStorage * unitOfStorage;
            const long petabyte = unitOfStorage * unitOfStorage * unitOfStorage * unitOfStorage * unitOfStorage;
            const long terabyte = unitOfStorage * unitOfStorage * unitOfStorage * unitOfStorage;
            const long gigabyte = unitOfStorage * unitOfStorage * unitOfStorage;
            const long megabyte = unitOfStorage * unitOfStorage;
            const long kilobyte = unitOfStorage;
            string unit;
            double valueToConvert;

            // Each branch shifts right by ten bits less than its unit's power of two and the final
            // division by 1024 completes the scaling; for example 3,145,728 gives 3072 after the
            // shift and 3.0 MB after the division.
            if (size >= exabyte)
            {
                unit = "E" + unitOfStorageString;
                valueToConvert = size >> 50;
            }
            else if (size >= petabyte)
            {
                unit = "P" + unitOfStorageString;
                valueToConvert = size >> 40;
            }
            else if (size >= terabyte)
            {
                unit = "T" + unitOfStorageString;
                valueToConvert = size >> 30;
            }
            else if (size >= gigabyte)
            {
                unit = "G" + unitOfStorageString;
                valueToConvert = size >> 20;
            }
            else if (size >= megabyte)
            {
                unit = "M" + unitOfStorageString;
                valueToConvert = size >> 10;
            }
            else if (size >= kilobyte)
            {
                unit = "K" + unitOfStorageString;
                valueToConvert = size;
            }
            else
            {
                // For example 512 prints as 512 Bytes, while 1536 reaches the kilobyte branch and
                // prints as 1.5 KB.
                return $"{size:D} Bytes";
            }

            // The invariant culture keeps the decimal separator a dot whatever the current locale.
            result = $"{string.Format(CultureInfo.InvariantCulture, "{0:0.0}", valueToConvert / kilobyte)} {unit}";
            return result;
        }

        /// <summary>
        /// Converts a length of bytes into a human readable form.
        /// </summary>
        /// <param name="size">A length of bytes.</param>
        /// <returns>A <see cref="String"/> represents a friendly form.</returns>
        public static string Readable(this ulong size)
        {
            return Readable((long)size);
        }
    }
}
