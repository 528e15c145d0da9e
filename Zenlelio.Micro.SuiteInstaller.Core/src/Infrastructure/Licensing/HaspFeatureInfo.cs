namespace Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing
{
    /// <summary>
    /// One feature of a dongle as the dongle's info query reports it, values as text;
    /// HaspApiHelper parses them into a Feature.
    /// </summary>
    public class HaspFeatureInfo
    {
        public string FeatureId { get; set; }

        public string FeatureName { get; set; }

        /// <summary>
        /// "trial" for a licence that runs for TotalTime seconds from TimeStart.
        /// </summary>
        public string LicenseType { get; set; }

        /// <summary>
        /// Unix seconds; empty for a permanent licence.
        /// </summary>
        public string ExpirationDate { get; set; }

        public string TimeStart { get; set; }

        public string TotalTime { get; set; }

        /// <summary>
        /// A number, or "unlimited".
        /// </summary>
        public string Seats { get; set; }

        /// <summary>
        /// Comma-separated; holds "network" for a network licence.
        /// </summary>
        public string Export { get; set; }

        public string LicenseManagerHostname { get; set; }

        public bool IsDisabled { get; set; }
    }
}
