/*
 * Collects Hasp license keys from an IHaspKeyReader and, for each key, reads its maintenance date
 * and feature list, turning each feature into a Feature that carries that maintenance date. The
 * resulting features are appended to a list supplied by the caller. Failures are contained at each
 * step: if the keys cannot be read, there are no keys; a bad maintenance date skips that key; a
 * failed feature read gives that key no features; and a mapping error skips just that feature.
 * Each of these is logged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing
{
    public sealed class HaspApiHelper : IHaspApiHelper
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();
        private readonly IHaspKeyReader haspKeyReader;

        public HaspApiHelper(IHaspKeyReader haspKeyReader)
        {
            this.haspKeyReader = haspKeyReader ?? throw new ArgumentNullException(nameof(haspKeyReader));
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, so any features already in the list,
        /// such as Flexera ones, are kept.
        /// </summary>
        public void GetFeatures(List<Feature> licenseFeatures)
        {
            if (licenseFeatures == null)
            {
                throw new ArgumentNullException(nameof(licenseFeatures));
            }

            logger.Info("Checking for Hasp keys..");
            var licenseKeys = GetLicenseKeys();
            if (licenseKeys.Length == 0)
            {
                logger.Info("No license key found.");
                return;
            }

            foreach (var licenseKey in licenseKeys)
            {
                DateTime maintenanceDate;
                try
                {
                    var maintenanceDateText = haspKeyReader.GetMaintenanceDate(licenseKey);
                    // Expects exactly eight digits in year, month, day order. Any other text, or
                    // null, throws, and the catch below then skips the whole key and all its
                    // features.
                    maintenanceDate = DateTime.ParseExact(maintenanceDateText, "yyyyMMdd", CultureInfo.InvariantCulture);
                    logger.Info("Maintenance date for " + licenseKey + ": " + maintenanceDateText);
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to parse maintenance date for license key: " + licenseKey + ".", ex);
                    continue;
                }

                // This call is outside the try blocks, so the ArgumentException it raises for a
                // blank key would propagate out of GetFeatures.
                var licenseFeatureInfos = GetLicenseFeatures(licenseKey);
                foreach (var featureInfo in licenseFeatureInfos)
                {
                    try
                    {
                        var feature = MapFeature(featureInfo, maintenanceDate);
                        licenseFeatures.Add(feature);
                        logger.Info($"Found feature: {featureInfo.FeatureName} (ID: {featureInfo.FeatureId}) ({feature.LicenseMode})");
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"Failed to map feature: {featureInfo.FeatureName} (ID: {featureInfo.FeatureId}).", ex);
                    }
                }
            }
        }

        /// <summary>
        /// The license manager hostname fills both the host id and the license source, and
        /// activation and fulfillment ids are empty. The maintenance date is always set, so
        /// Feature.IsActive is true unless the feature is disabled.
        /// </summary>
        private static Feature MapFeature(HaspFeatureInfo featureInfo, DateTime maintenanceDate)
        {
            if (string.IsNullOrWhiteSpace(featureInfo.FeatureName))
            {
                throw new FormatException("Feature name is missing.");
            }

            var capacity = ParseSeats(featureInfo.Seats);
            var (startDate, endDate) = ResolveDates(featureInfo);
            // An export list such as "local, network" contains "network" and gives Network mode. A
            // blank export list gives Local.
            var isLocal = !ContainsDelimitedValue(featureInfo.Export, "network");
            var licenseMode = isLocal ? LicenseMode.Local.ToString() : LicenseMode.Network.ToString();

            return new Feature(
                featureInfo.FeatureName,
                version: null,
                0,
                capacity,
                string.Empty,
                featureInfo.LicenseManagerHostname,
                string.Empty,
                startDate,
                endDate,
                featureInfo.LicenseManagerHostname,
                isLocal,
                licenseMode,
                false,
                featureInfo.IsDisabled,
                maintenanceDate);
        }

        /// <summary>
        /// A trial runs from time_start for total_time seconds; for example, start 1000 with total
        /// 86400 ends one day later. Other license types start at today's midnight and end at
        /// exp_date, or at DateTime.MaxValue when exp_date is blank. Out-of-range seconds throw,
        /// and GetFeatures then skips the feature.
        /// </summary>
        private static (DateTime StartDate, DateTime EndDate) ResolveDates(HaspFeatureInfo featureInfo)
        {
            if (string.Equals(featureInfo.LicenseType, "trial", StringComparison.OrdinalIgnoreCase))
            {
                var startDate = ParseUnixSeconds(featureInfo.TimeStart, "time_start");
                var totalTimeSeconds = ParseLong(featureInfo.TotalTime, "total_time");
                var trialEndDate = startDate.AddSeconds(totalTimeSeconds);
                return (startDate, trialEndDate);
            }

            if (string.IsNullOrWhiteSpace(featureInfo.ExpirationDate))
            {
                return (DateTime.Now.Date, DateTime.MaxValue);
            }

            var endDate = ParseUnixSeconds(featureInfo.ExpirationDate, "exp_date");
            return (DateTime.Now.Date, endDate);
        }

        /// <summary>
        /// "unlimited" in any casing becomes int.MaxValue, so a consume count of 0 never reaches
        /// it. "5" gives 5, and "0" gives 0, which makes Feature.IsExhausted true.
        /// </summary>
        private static int ParseSeats(string value)
        {
            if (string.Equals(value, "unlimited", StringComparison.OrdinalIgnoreCase))
            {
                return int.MaxValue;
            }

            return ParseInt(value, "seats");
        }

        /// <summary>
        /// Uses the invariant culture with NumberStyles.Integer, which accepts surrounding
        /// whitespace and a leading sign, so negative values parse; anything else throws.
        /// </summary>
        private static int ParseInt(string value, string fieldName)
        {
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
            {
                return parsed;
            }

            throw new FormatException($"Invalid integer for '{fieldName}': '{value}'.");
        }

        private static long ParseLong(string value, string fieldName)
        {
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
            {
                return parsed;
            }

            throw new FormatException($"Invalid integer for '{fieldName}': '{value}'.");
        }

        private static DateTime ParseUnixSeconds(string value, string fieldName)
        {
            if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var unixSeconds))
            {
                throw new FormatException($"Invalid unix seconds for '{fieldName}': '{value}'.");
            }

            // DateTimeOffset.DateTime gives the UTC clock time of the instant, with
            // DateTimeKind.Unspecified.
            return DateTimeOffset.FromUnixTimeSeconds(unixSeconds).DateTime;
        }

        /// <summary>
        /// Matches whole, trimmed, comma-separated items case-insensitively, so "Network" matches
        /// but "networked" does not.
        /// </summary>
        private static bool ContainsDelimitedValue(string value, string delimitedValue)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            return value
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Any(item => string.Equals(item, delimitedValue, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A null result from the reader becomes an empty array, and a failing reader is logged and
        /// treated as having no keys.
        /// </summary>
        private string[] GetLicenseKeys()
        {
            try
            {
                var keys = haspKeyReader.GetKeys() ?? Array.Empty<string>();
                foreach (var key in keys)
                {
                    logger.Info("GetLicenseKeys(): Found license key: " + key);
                }

                return keys;
            }
            catch (Exception ex)
            {
                logger.Error("Failed to read Hasp license keys.", ex);
                return Array.Empty<string>();
            }
        }

        private HaspFeatureInfo[] GetLicenseFeatures(string licenseKey)
        {
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(licenseKey));
            }

            try
            {
                return haspKeyReader.GetFeatures(licenseKey) ?? Array.Empty<HaspFeatureInfo>();
            }
            catch (Exception ex)
            {
                logger.Error("Failed to read Hasp features for license key: " + licenseKey + ".", ex);
                return Array.Empty<HaspFeatureInfo>();
            }
        }
    }
}
