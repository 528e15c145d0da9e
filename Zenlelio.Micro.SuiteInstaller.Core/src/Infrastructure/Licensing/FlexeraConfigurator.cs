using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing
{
    /// <summary>
    /// In order to be successful towards Flexera, we must add certain licensing sources to our applications.
    /// We should not mess with already existing license sources.
    /// </summary>
    internal static class FlexeraConfigurator
    {
        private const string Separator = ";";
        private static readonly string[] NoLicenseSources = Array.Empty<string>();

        /// <summary>
        /// Returns the license sources that we want to have available when connecting to Flexera.
        /// </summary>
        public static IEnumerable<string> GetMandatoryLicenseSources()
        {
            // In addition to existing license path, the programs will need to check for new licenses in the License folders below ProgramData.
            // Note that the user account of different applications may be different. For example, the FlexNetLicensingService must have permission to use this same license path.
            var programDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            
            // Both folders are always returned in this order; callers treat it as highest
            // precedence first.
            yield return Path.Combine(programDataFolder, "Carl Zenlelio", "License");
            yield return Path.Combine(programDataFolder, "Zenlelio", "License");
        }

        /// <param name="mandatoryLicenseSources">
        /// A collection of locations from which the license can be found, order from highest to lowest presedence.
        /// </param>
        /// <param name="currentLicenseSources">
        /// Current configuration of license sources.
        /// </param>
        /// <returns>
        /// A value for the license source configuration that contains the given license sources in addition to existing sources.
        /// </returns>
        public static string CombineLicenseSources(IEnumerable<string> mandatoryLicenseSources, string currentLicenseSources)
        {
            if (mandatoryLicenseSources == null)
            {
                throw new ArgumentNullException(nameof(mandatoryLicenseSources));
            }

            // A null or blank current value adds no existing sources, so the result is just the
            // mandatory folders.
            var existingLicenseSources = ParseLicenseSources(currentLicenseSources);

            return FormatLicenseSources(CombineLicenseSources(mandatoryLicenseSources, existingLicenseSources));
        }

        private static IEnumerable<string> ParseLicenseSources(string value)
        {
            return value?
                .Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries)
                .Select(c => c.Trim())
                .Where(c => c != string.Empty) ?? NoLicenseSources;
        }

        private static IEnumerable<string> CombineLicenseSources(IEnumerable<string> mandatoryLicenseSources, IEnumerable<string> existingLicenseSources)
        {
            // Mandatory sources come first. Distinct keeps the first occurrence ignoring case, so
            // an existing entry that duplicates a mandatory one is dropped from its old position;
            // for example "c:\a;C:\A;x" with mandatory "C:\A" gives "C:\A;x".
            return mandatoryLicenseSources.Concat(existingLicenseSources).Distinct(StringComparer.InvariantCultureIgnoreCase);
        }

        private static string FormatLicenseSources(IEnumerable<string> licenseSources)
        {
            return string.Join(Separator, licenseSources);
        }
    }
}
