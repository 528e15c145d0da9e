/*
 * Small string helpers for null or empty checks, zip extension detection, truncation and
 * membership tests.
 */
using System.IO;
using System.Linq;


namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string str) => string.IsNullOrEmpty(str);
        public static bool HasContent(this string str) => !string.IsNullOrEmpty(str);

        public static bool IsNullOrWhiteSpace(this string str) => string.IsNullOrWhiteSpace(str);

        /// <summary>
        /// The extension is lowered, so archive.ZIP counts as a zip file.
        /// </summary>
        public static bool IsZipFile(this string filename) => Path.GetExtension(filename).ToLower() == ".zip";

        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // Values up to maxLength are returned unchanged; for example Truncate of abcdef with 3
            // gives abc.
            return value.Length <= maxLength ? value : value[..maxLength];
        }

        public static bool In<T>(T value, params T[] criteria) where T : struct, System.IConvertible
        {            
            return criteria.Contains(value);
        }

        public static bool In(this string value, params string[] criteria)
        {
#pragma warning disable CS8604 // Possible null reference argument.
            // string.Equals here is ordinal and case-sensitive, so A is not In a.
            return criteria.Any(value.Equals);
#pragma warning restore CS8604 // Possible null reference argument.
        }        
    }
}
