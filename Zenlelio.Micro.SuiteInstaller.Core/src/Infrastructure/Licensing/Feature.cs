/*
 * Holds one immutable licensed feature built from either a Flexera fulfillment or a Hasp key. Its
 * derived properties work out validity at read time from the dates, seat counts and DateTime.Now,
 * so the same instance can change state as time passes. IsActive links a feature to the current
 * machine through ActivationLibraryHelper.DongleId or through a maintenance date. IsMatching
 * checks a feature against the criteria of a license strategy. Equality and hashing use only a
 * subset of the fields: host, activation and fulfillment ids, the disabled flag, the maintenance
 * date and IsLocal are ignored.
 */
using System;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing
{
    public class Feature
    {
        /// <summary>
        /// Stores every value without checking it. GetHashCode calls GetHashCode directly on Name,
        /// LicenseSource and LicenseMode, so these must be non-null for a feature to be hashed.
        /// </summary>
        public Feature(
                string name,
                Version version,
                int consumeCount,
                int capacity,
                string activationId,
                string hostId,
                string fulfillmentId,
                DateTime startDate,
                DateTime endDate,
                string licenseSource,
                bool isLocal,
                string licenseMode,
                bool isSelfConsumed,
                bool isDisabled,
                DateTime? maintenanceDate = null)
            {
                Name = name;
                Version = version;
                ConsumeCount = consumeCount;
                Capacity = capacity;
                StartDate = startDate;
                EndDate = endDate;
                LicenseSource = licenseSource;
                IsLocal = isLocal;
                LicenseMode = licenseMode;
                IsSelfConsumed = isSelfConsumed;
                ActivationId = activationId;
                HostId = hostId;
                FulfillmentId = fulfillmentId;
                IsDisabled = isDisabled;
                MaintenanceDate = maintenanceDate;
            }
        public string Name { get; }

        public Version Version { get; }

        public int ConsumeCount { get; }

        public int Capacity { get; }

        public DateTime StartDate { get; }

        public DateTime EndDate { get; }

        public string LicenseSource { get; }

        public string LicenseMode { get; }

        public string ActivationId { get; }

        public string HostId { get; }
        
        public string FulfillmentId { get; }

        public bool IsDisabled { get; }
        
        public DateTime? MaintenanceDate { get; }

        public bool IsSelfConsumed { get; }

        public bool IsLocal { get; }

        /// <summary>
        /// This is true only for the exact DateTime.MaxValue, which both license readers use to
        /// mean no expiry.
        /// </summary>
        public bool IsPermanent => EndDate == DateTime.MaxValue;

        /// <summary>
        /// A Flexera feature (consume 0, capacity 1) is never exhausted. A Hasp feature with seats
        /// "0" gives 0 &gt;= 0 and is exhausted, and self-consumed features are never exhausted.
        /// </summary>
        public bool IsExhausted => ConsumeCount >= Capacity && !IsSelfConsumed;

        public bool IsValid => !IsExhausted && !IsExpired;

        public bool IsActive
        {
            get
            {
                if (IsDisabled)
                {
                    return false;
                }

                // First check Hasp-reader maintenance date state, because older Flexera-only licenses
                // still need Flexera activation/fulfillment metadata as fallback.
                if (MaintenanceDate.HasValue)
                {
                    return true;
                }

                // A host id that is blank or reads "not available" in any casing cannot be matched
                // to a dongle, so the feature counts as active if it carries either an activation
                // id or a fulfillment id.
                if (HostId.IsNullOrWhiteSpace() || HostId.ToLowerInvariant() == "not available")
                {
                    return !ActivationId.IsNullOrWhiteSpace()
                           || !FulfillmentId.IsNullOrWhiteSpace();
                }

                // Requires an exact match with the last dongle id list received from the
                // activation service.
                return HostId == ActivationLibraryHelper.DongleId;
            }
        }

        public bool IsExpired
        {
            get
            {
                // A start date in the future also counts as expired, so IsValid is false before
                // the license period begins.
                if (DateTime.Now < StartDate)
                {
                    return true;
                }

                return DateTime.Now > EndDate;
            }
        }

        public long ExpireDays
        {
            get
            {
                if (DateTime.Now < StartDate)
                {
                    return 0;
                }

                if (DateTime.Now > EndDate)
                {
                    return 0;
                }

                // The cast truncates, so 2.9 remaining days reports 2. A permanent feature reports
                // a very large number of days rather than a special value.
                return (long)(EndDate - DateTime.Now).TotalDays;
            }
        }

        /// <summary>
        /// Matches if any criterion has exactly this name (case-sensitive), the feature's version
        /// is at least the criterion's minimum, and the feature is currently valid.
        /// </summary>
        public bool IsMatching(LicenseStrategy licenseStrategy)
        {
            return licenseStrategy.LicenseCriteria.Any(criterion => Name == criterion.FullFeatureKey
                                                                   && Version >= criterion.MinimumRequiredVersion
                                                                   && IsValid);
        }

        public override bool Equals(object other)
        {
            if (other is not Feature feature)
            {
                return false;
            }

            return Name == feature.Name
                   && Version == feature.Version
                   && ConsumeCount == feature.ConsumeCount
                   && Capacity == feature.Capacity
                   && StartDate == feature.StartDate
                   && EndDate == feature.EndDate
                   && LicenseSource == feature.LicenseSource
                   && LicenseMode == feature.LicenseMode
                   && IsSelfConsumed == feature.IsSelfConsumed;
        }

        /// <summary>
        /// Combines the same fields that Equals compares, so equal features hash alike. A null
        /// Version contributes 0, and unchecked lets the multiplications wrap around without
        /// throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (((((((((1430287 * 7302013) ^ Name.GetHashCode()) * 7302013
                           ^ (Version?.GetHashCode() ?? 0)) * 7302013 ^ ConsumeCount.GetHashCode()) * 7302013
                         ^ Capacity.GetHashCode()) * 7302013 ^ StartDate.GetHashCode()) * 7302013 ^ EndDate.GetHashCode())
                        * 7302013 ^ LicenseSource.GetHashCode()) * 7302013 ^ LicenseMode.GetHashCode()) * 7302013
                       ^ IsSelfConsumed.GetHashCode();
            }
        }

        public override string ToString()
        {
            var versionString = Version?.ToString();
            // A null version leaves an empty slot, for example "Name ( host.Network)".
            return $"{Name} ({versionString} {LicenseSource}.{LicenseMode})";
        }
    }
}
