/*
 * Creates a single activation service on first use, converts the features of each fulfillment it
 * reports into Feature objects, and keeps track of the dongle id the service sends back through a
 * callback. The Service getter builds and initializes the service under a lock. If initialization
 * throws, the error is logged, the field stays null, and the next read tries again.
 * GetFlexeraLicenses reads through Service, so its first call is what triggers initialization.
 * DongleId changes only when the service calls OnDongleNotify with a different value, and each
 * change publishes DongleChangedEvent; Feature.IsActive compares host ids against this value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using Zenlelio.Licensing.ActivationLibrary;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;
using FlexeraFulfillment = Zenlelio.Licensing.ActivationLibrary.Types.Fulfillment;
using FlexeraFeature = Zenlelio.Licensing.ActivationLibrary.Types.Feature;

namespace Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing
{
    public static class ActivationLibraryHelper
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();
        private static readonly LogHelper logHelper = new LogHelper(typeof(ActivationLibraryHelper));

        /// <summary>
        /// Guards the lazy initialization so that threads reading Service at the same time cannot
        /// create or initialize two service instances.
        /// </summary>
        private static readonly object syncRoot = new();
        private static IZenlelioActivationService service;
        private static DongleNotifyDelegate dongleNotifyCallback;

        /// <summary>
        /// Stays null until the service first calls OnDongleNotify; it is written from that
        /// callback and read by Feature.IsActive.
        /// </summary>
        public static string DongleId { get; private set; }

        private static IZenlelioActivationService Service
        {
            get
            {
                lock (syncRoot)
                {
                    if (service == null)
                    {
                        try
                        {
                            logger.Info("Initializing Zenlelio FNP activation service");

                            var serviceInstance = new ZenlelioFnpActivationService();

                            // Keep strong reference to callback to prevent garbage collection
                            dongleNotifyCallback = OnDongleNotify;

                            // Passes the directory of the executing assembly to Initialize as the
                            // DLL load path, so the lookup does not depend on the process working
                            // directory.
                            var basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                            var loadPath = new DllLoadPath(basePath);
                            logger.Info($"DllLoadPath: {loadPath.Directory}");

                            serviceInstance.Initialize(
                                logHelper,
                                dongleNotifyCallback,
                                ActivationServiceEnvironment.Production,
                                licenseLocationsString: null,
                                dllLoadPath: loadPath);

                            // The field is assigned only after Initialize returns, so a failed
                            // initialization leaves it null and later reads retry from scratch.
                            service = serviceInstance;
                            logger.Info("Initialization of Zenlelio FNP activation service finished");
                        }
                        catch (Exception e)
                        {
                            logger.Error("Exception when initializing Zenlelio FNP activation service", e);
                        }
                    }
                }

                // Returns null after a failed initialization; callers in this class guard against
                // that with the null-conditional operator.
                return service;
            }
        }

        public static List<Feature> GetFlexeraLicenses()
        {
            var features = new List<Feature>();

            try
            {
                // An uninitialized service or a null result gives an empty list; an exception part
                // way through the loop still returns the features collected before it.
                var fulfillments = Service?.GetFulfillments();
                if (fulfillments == null)
                {
                    return features;
                }

                foreach (var fulfillment in fulfillments)
                {
                    var fulfillmentFeatures = GetFeatures(fulfillment);
                    features.AddRange(fulfillmentFeatures);
                }
            }
            catch (Exception e)
            {
                logger.Error("Exception in GetFlexeraLicenses", e);
            }

            return features;
        }

        private static IList<Feature> GetFeatures(FlexeraFulfillment fulfillment)
        {
            var features = new List<Feature>();
            foreach (var feature in fulfillment.Features)
            {
                // If parsing fails, featureVersion is null, and that null is stored as the
                // feature's Version.
                Version.TryParse(feature.Version, out var featureVersion);

                // A missing or unparseable expiration becomes DateTime.MaxValue, which
                // Feature.IsPermanent reports as permanent; parsing uses the current culture.
                if (!DateTime.TryParse(feature.Expiration, out var featuresDateEnd))
                {
                    featuresDateEnd = DateTime.MaxValue;
                }

                // Consume count 0 with capacity 1 keeps IsExhausted false, and the start date is
                // today at midnight. The activationId slot receives an empty string, while the
                // fulfillment's ActivationId goes into the fulfillmentId slot, so Feature.IsActive
                // can still succeed when no host id is present.
                var licenseFeature = new Feature(
                        feature.Name,
                        featureVersion,
                        0,
                        1,
                        string.Empty,
                        fulfillment.HostId,
                        fulfillment.ActivationId,
                        DateTime.Now.Date,
                        featuresDateEnd, "FlexeraLicenseProvider", true, LicenseMode.Local.ToString(), false, fulfillment.Disabled,
                        maintenanceDate: null);
                features.Add(licenseFeature);
            }

            return features;
        }

        private static void OnDongleNotify(string csvList, int count)
        {
            // This is an ordinal, case-sensitive comparison, so repeated notifications with an
            // identical list neither log nor publish again; the count argument plays no part in
            // the decision.
            if (!string.Equals(DongleId, csvList))
            {
                logger.Debug($@"Dongle Id: {csvList}", nameof(OnDongleNotify));
                DongleId = csvList;

                // The event bus is resolved on every change rather than cached, so it only has to
                // be registered by the time the first change arrives.
                var eventBus = ServiceLocator.GetInstance<IEventBus>();
                eventBus.GetEvent<DongleChangedEvent>().Publish();
            }
        }
    }
}
