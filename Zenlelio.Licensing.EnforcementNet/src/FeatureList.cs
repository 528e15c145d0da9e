/*
 * Wraps a native feature list. FeatureList holds the native handle and creates one Feature per
 * index. Each Feature keeps a managed copy of its entry, filled by Update from the native
 * LeFeature struct that RequestElementData reads. Consuming or releasing a feature goes back
 * through its list: the list checks the copied fields, calls the native library with the feature's
 * source as server, and then calls UpdateList so the copies reflect the change. The finalizer
 * frees the native list handle once.
 */
using System.Runtime.InteropServices;
using System;
using System.IO;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

namespace Zenlelio.Licensing.EnforcementNet
{
    internal class Feature : IFeature, ManagedContainer.IUpdateableNativeElement<LicenseEnforcementPINVOKE.LeFeature>
    {
        private readonly FeatureList _FeatureList;

        internal Feature(FeatureList featureList, int index)
        {
            _FeatureList = featureList;
            Index = index;
        }

        /// <summary>
        /// The default timeout of 0 is passed on unchanged and replaces the nine-second default of
        /// ConsumeOptions.
        /// </summary>
        public void Consume(ushort timeoutSeconds = 0)
        {
            _FeatureList.Consume(this, timeoutSeconds);
        }

        public void Release()
        {
            _FeatureList.Release(this);
        }

        /// <summary>
        /// Position in the native list, fixed at creation and used as the native lookup index.
        /// </summary>
        public int Index { get; }
        public string Name { get; private set; }
        public string Version { get; private set; }
        public string Startdate { get; private set; }
        public string Expirydate { get; private set; }
        public string Source { get; private set; }
        public string LicenseMode { get; private set; }
        public int Consumed { get; private set; }
        public int NumLicenses { get; private set; }
        public string FeatureDisplayName { get; private set; }
        public string ProductName { get; private set; }
        public string ProductVersion { get; private set; }
        public string ProductKey { get; private set; }
        public string ActivationId { get; private set; }
        public string LockCriteria { get; private set; }
        public string EntitlementId { get; private set; }
        public bool IsActive { get; private set; }
        /// <summary>
        /// Copies every field of the native struct. Until this runs, the string properties stay
        /// null, which makes Consume and Release throw.
        /// </summary>
        public void Update(LicenseEnforcementPINVOKE.LeFeature data)
        {
            Name = data.name;
            Version = data.version;
            Startdate = data.startDate;
            Expirydate = data.expiryDate;
            Source = data.source;
            LicenseMode = data.licenseMode;
            Consumed = data.consumed;
            NumLicenses = data.numLicenses;
            FeatureDisplayName = data.featureDisplayName;
            ProductName = data.productName;
            ProductVersion = data.productVersion;
            ProductKey = data.productKey;
            ActivationId = data.activationId;
            LockCriteria = data.lockCriteria;
            EntitlementId = data.entitlementId;
            IsActive = data.isActive;
        }

        public override string ToString() => $"{Name} [{Version}] [Source: {Source}] [Mode: {LicenseMode}] [Start: {Startdate}] [Expiry: {Expirydate}] [Consumed: {Consumed}] [NumLicenses: {NumLicenses}] " +
                $"[FeatureDisplayName: {FeatureDisplayName}] [ProductName: {ProductName}] [ProductVersion: {ProductVersion}] [ProductKey: {ProductKey}]  " +
                $"[ActivationId: {ActivationId}] [LockCriteria: {LockCriteria}] [Entitlement ID: {EntitlementId}] [Is Active: {IsActive}]";
    }

    /// <summary>
    /// Container of license entitlements which is consumable.
    /// </summary>
    internal class FeatureList : ManagedContainer.NativeList<Feature, LicenseEnforcementPINVOKE.LeFeature, IFeature>, IFeatureList
    {
        /// <summary>
        /// Native list handle; it is set to zero after freeing so the finalizer frees it at most
        /// once.
        /// </summary>
        private HandleRef _NativeHandleRef;

        internal FeatureList(IntPtr featureHandle, int numberOfFeatures)
            : base(numberOfFeatures)
        {
            _NativeHandleRef = new HandleRef(null, featureHandle);
        }

        ~FeatureList()
        {
            if (_NativeHandleRef.Handle != IntPtr.Zero)
            {
                LicenseEnforcementPINVOKE.LeFreeFeatureList_C(_NativeHandleRef.Handle);

                _NativeHandleRef = new HandleRef(null, IntPtr.Zero);
            }
        }

        public void Consume(Feature feature, ushort timeoutSeconds = 0)
        {
            // The fields are set only by Update, so a feature that has not been filled fails here.
            // String concatenation shows null fields as empty: a name of "A" with no version gives
            // "Feature name (A), version (), ...".
            if (feature.Name == null || feature.Version == null || feature.Source == null)
            {
                throw new InvalidDataException("Feature name (" + feature.Name + "), version (" + feature.Version + "), and/or source (" + feature.Source + ") are not set");
            }

            ConsumeOptions options = new ConsumeOptions();
            options.Server = feature.Source;
            // Example: feature.Consume() passes timeoutSeconds 0, so TimeOutSeconds becomes 0, not
            // 9.
            options.TimeOutSeconds = timeoutSeconds;
            LicenseEnforcementLibrary.ConsumeFeatureWithOptions(_NativeHandleRef.Handle, feature.Name, feature.Version, options);

            // Refreshes element data after the native call so managed copies such as Consumed
            // match the new native state.
            UpdateList();
        }

        public void Release(Feature feature)
        {
            // Unlike Consume, Source may be null here and is passed on unchanged as the server.
            if (feature.Name == null || feature.Version == null)
            {
                throw new InvalidDataException("Feature name (" + feature.Name + ") and version (" + feature.Version + ") are not set");
            }

            ReleaseOptions options = new ReleaseOptions();
            options.Server = feature.Source;
            LicenseEnforcementLibrary.ReleaseFeatureWithOptions(_NativeHandleRef.Handle, feature.Name, feature.Version, options);

            UpdateList();
        }

        /// <summary>
        /// Override used by the NativeList base to build the element for an index, tying it back to
        /// this list for Consume and Release.
        /// </summary>
        protected override Feature CreateElementAt(int index)
        {
            return new Feature(this, index);
        }

        protected override void RequestElementData(Feature feature, IntPtr buffer)
        {
            // Fills the unmanaged buffer with the native entry at the feature's index, cast to
            // uint for the native call.
            LicenseEnforcementLibrary.GetFeature(_NativeHandleRef.Handle, (uint)feature.Index, buffer);
        }
    }
}
