/*
 * Abstract base for license checks, holding a full feature key and the lowest product version that
 * satisfies it.
 */
using System;

namespace Zenlelio.Micro.Infrastructure.Licensing
{
    public abstract class LicenseCriteria
    {
        public LicenseCriteria(string fullFeatureKey, Version minimumRequiredVersion)
        {
            FullFeatureKey = fullFeatureKey;
            MinimumRequiredVersion = minimumRequiredVersion;
        }

        public string FullFeatureKey { get; }

        public Version MinimumRequiredVersion { get; }
    }
}
