using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels
{
    /// <summary>
    /// Class LicenseDataModel.
    /// </summary>
    public class LicenseDataModel
    {
        /// <summary>
        /// The metadata
        /// </summary>
        private readonly LicenseMetadata metadata;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseDataModel"/> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        public LicenseDataModel(LicenseMetadata metadata)
        {
            this.metadata = metadata;
        }

        /// <summary>
        /// Gets the license string.
        /// </summary>
        /// <value>The name of the license.</value>
        public string LicenseString => metadata.LicenseString;

        /// <summary>
        /// Gets the minimum version.
        /// </summary>
        /// <value>The minimum version.</value>
        public Version MinimumVersion => metadata.MinimumVersion;

        /// <summary>
        /// Gets the maximum version.
        /// </summary>
        /// <value>The maximum version.</value>
        public Version MaximumVersion => metadata.MaximumVersion;

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid => !LicenseString.IsNullOrEmpty();

        /// <summary>
        /// Determines whether the specified licensed features is activated.
        /// </summary>
        /// <param name="licensedFeatures">The licensed features.</param>
        /// <returns><c>true</c> if the specified licensed features is activated; otherwise, <c>false</c>.</returns>
        public bool IsActivated(IEnumerable<Feature> licensedFeatures)
        {
            // A feature counts only when it is valid, active, named exactly like the license
            // string (case-sensitive) and within the version range; an empty feature list gives
            // false.
            return licensedFeatures.Any(
                f => f.IsValid && f.IsActive && f.Name == this.LicenseString &&
                     this.IsVersionInRange(featureVersion: f.Version));
        }

        /// <summary>
        /// Unlike IsActivated, this ignores the active flag and the version range. The comparison
        /// is strictly later, so a maintenance date equal to the publish date gives false.
        /// </summary>
        public bool IsMaintenanceDateAfterPublishDate(IEnumerable<Feature> licensedFeatures, DateTime publishDate)
        {
            return licensedFeatures.Any(f => f.IsValid && f.Name == LicenseString && f.MaintenanceDate > publishDate);
        }

        public bool HasMaintenanceDate(IEnumerable<Feature> licensedFeatures)
        {
            // Only the name and validity are checked, so the date may come from a feature that
            // would not pass IsActivated.
            return licensedFeatures.Any(f => f.IsValid && f.Name == LicenseString && f.MaintenanceDate != null);
        }

        public override string ToString()
        {
            // Prints "Any" when there is no minimum version; the maximum is never shown.
            var minVersionText = this.MinimumVersion?.ToString() ?? "Any";
            return this.LicenseString + "," + minVersionText;
        }

        /// <summary>
        /// A null bound means that side is open, so a license with neither bound accepts every
        /// feature version; both bounds are inclusive.
        /// </summary>
        private bool IsVersionInRange(Version featureVersion)
        {
            if (this.MinimumVersion == null && this.MaximumVersion == null)
            {
                return true;
            }

            if (this.MinimumVersion == null)
            {
                return featureVersion <= this.MaximumVersion;
            }

            if (this.MaximumVersion == null)
            {
                return this.MinimumVersion <= featureVersion;
            }

            return this.MinimumVersion <= featureVersion && featureVersion <= this.MaximumVersion;
        }
    }
}
