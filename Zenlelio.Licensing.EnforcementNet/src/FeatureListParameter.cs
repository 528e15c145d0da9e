namespace Zenlelio.Licensing.EnforcementNet
{
    /// <summary>
    /// Configures the behavior of fetching a list of feature entitlements.
    /// </summary>
    public class FeatureListParameter
    {
        /// <summary>
        /// Use caching service to fetch feature list.
        /// </summary>
        /// <remarks>
        /// Default: false
        /// </remarks>
        public bool UseCachingService { get; set; } = false;

        /// <summary>
        /// Include license info in feature list.
        /// </summary>
        /// <remarks>
        /// Default: true
        /// </remarks>
        public bool IncludeLicenseInfo { get; set; } = true;

        /// <summary>
        /// Timeout of the caching service in seconds.
        /// </summary>
        /// <remarks>
        /// Default: 120 seconds
        /// </remarks>
        public int CachingServiceTimeoutSeconds { get; set; } = 120;
    }
}
