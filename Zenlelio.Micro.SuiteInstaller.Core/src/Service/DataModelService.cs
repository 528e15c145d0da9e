/*
 * Keeps the product model built from the active data provider, merges it with the installed
 * products and publishes a DataModelChangedEvent on the event bus whenever the provider status
 * changes. The constructor subscribes to the provider manager's status event and then builds the
 * model once from the current provider. On each status change the provider part is rebuilt
 * synchronously. A background task then waits for the installed products manager, refreshes the
 * flat package snapshot and publishes the event. That snapshot is shared between the background
 * task and IsSharedComponent callers, so every access to it is guarded by syncRoot.
 */
using System.Windows.Threading;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class DataModelService : IDataModelService
    {
        private readonly IDataProviderManager dataProviderManager;
        private readonly IInstalledProductsManager installedProductsManager;
        private readonly IEventBus eventBus;
        private static readonly ILog logger = LoggerFactory.GetLogger();
        /// <summary>
        /// Flat snapshot of every package across AllProducts. It is rebuilt by ResetAllPackagesList
        /// and read by IsSharedComponent, and both do so only under syncRoot.
        /// </summary>
        private List<PackageDataModel> allPackages = new List<PackageDataModel>();
        private readonly object syncRoot = new object();

        /// <inheritdoc />
        public IList<ProductDataModel> ProviderProducts { get; } = new List<ProductDataModel>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DataModelService"/> class.
        /// </summary>
        /// <param name="dataProviderManager">The instance of <see cref="IDataProviderManager"/>.</param>
        /// <param name="installedProductsManager">The instance of <see cref="IInstalledProductsManager"/>.</param>
        public DataModelService(IDataProviderManager dataProviderManager, IInstalledProductsManager installedProductsManager)
        {
            this.dataProviderManager = dataProviderManager;
            // The handler drops the sender and passes only the event args on. It is attached
            // before the initial build, so a status change raised from here on triggers a full
            // rebuild.
            this.dataProviderManager.OnProviderStatusChanged += (_, e) => OnProviderStatusChanged(e);
            this.installedProductsManager = installedProductsManager;
            // The event bus is resolved from the service locator instead of being passed in like
            // the two managers.
            eventBus = ServiceLocator.GetInstance<IEventBus>();

            // OwnProduct is assigned again only when a provider delivers an own product whose
            // first package is valid.
            OwnProduct = null;

            logger.Info("Invoking creation and validation of model...");
            // When the manager has no active provider yet, nothing is built: PackageDb stays null
            // and ProviderProducts stays empty.
            InvokeModelCreationAndValidation(this.dataProviderManager.ActiveProvider);
        }

        /// <inheritdoc />
        public IDataProvider ActiveProvider => dataProviderManager.ActiveProvider;

        /// <inheritdoc />
        public DataProviderStatus ProviderStatus => ActiveProvider?.Status ?? DataProviderStatus.Unknown;

        /// <inheritdoc />
        public bool ProviderHasError => dataProviderManager.ProviderHasError;

        /// <inheritdoc />
        public PackageDbDataModel PackageDb { get; private set; }

        /// <inheritdoc />
        public IEnumerable<ProductDataModel> InstalledProducts => installedProductsManager.InstalledProducts;

        /// <inheritdoc />
        public IEnumerable<ProductDataModel> AllProducts => MergeProviderAndInstalledProducts(ProviderProducts, InstalledProducts);

        /// <inheritdoc />
        public ProductDataModel OwnProduct { get; private set; }

        /// <inheritdoc />
        public string ErrorMessage => ProviderStatus.ToShortString() + " (" + ActiveProvider.Url + ").";

        /// <inheritdoc />
        public string ErrorMessageDescription => ProviderStatus.ToDescriptionString() + ".";

        /// <inheritdoc />
        public bool IsUpdatingProviderProducts { get; private set; }

        /// <inheritdoc />
        public PackageDataModel FindProviderPackage(string packageId, Version version)
        {
            // Searches the provider products in list order and takes the first package in each
            // whose Id and Version both match exactly. Lazy evaluation stops at the first product
            // that yields a match; the result is null when none matches.
            return ProviderProducts.Select(product => product.AllPackages.FirstOrDefault(p => p.Id == packageId && p.Version == version)).FirstOrDefault(package => package != null);
        }

        /// <summary>
        /// Determines whether the specified <see cref="PackageDataModel"/> is a shared component package.
        /// A package is a shared component package if the same package is also
        /// part of another, installed product version. This works only if all packages in this model represent
        /// the current state i.e. if they are installed
        /// </summary>
        /// <param name="package">The package.</param>
        public bool IsSharedComponent(PackageDataModel package)
        {
            lock (syncRoot)
            {
                // The package's own product version is excluded, so a package that is installed in
                // only one version returns false. The same Id and Version installed under a second
                // product version returns true.
                return allPackages.Any(p => p.Id == package.Id &&
                                            p.Version == package.Version &&
                                            !p.Category.ProductVersion.Equals(package.Category.ProductVersion) &&
                                            p.Category.ProductVersion.IsInstalled);
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Counting InstalledProducts enumerates the manager's sequence each time this is
            // called.
            return "Data Model Manager (Own package: " + (OwnProduct?.AllPackages.FirstOrDefault()?.Version?.ToString() ?? "Not available") +
                   $", Provider products: {ProviderProducts.Count}, Installed products: {InstalledProducts.Count()})";
        }

        private void ResetAllPackagesList()
        {
            // Clear and AddRange run under one lock, so IsSharedComponent never sees a half-filled
            // list.
            lock (syncRoot)
            {
                allPackages.Clear();
                // Reading AllProducts runs a fresh merge, so the snapshot reflects provider and
                // installed products as of this call.
                allPackages.AddRange(AllProducts.SelectMany(product => product.Versions).SelectMany(version => version.AllPackages));
            }
        }

        private IEnumerable<ProductDataModel> MergeProviderAndInstalledProducts(IEnumerable<ProductDataModel> providerProducts, IEnumerable<ProductDataModel> installedProducts)
        {
            // Provider products come first in the result, and installed products that match none
            // of them are appended after.
            List<ProductDataModel> mergedList = new();

            // We need to create new nodes as they might be part of other trees
            foreach (ProductDataModel providerProduct in providerProducts.ToList())
            {
                // The copy is built only from the provider product's PackageDb and Id, so the
                // provider's own instance is never placed in the merged list.
                ProductDataModel newProduct = new(providerProduct.PackageDb, providerProduct.Id);
                mergedList.Add(newProduct);
            }

            // The own product is left out, so it never appears in AllProducts.
            foreach (ProductDataModel installedNode in installedProducts.Where(p => !p.Equals(OwnProduct)))
            {
                ProductDataModel mergedProduct = mergedList.FirstOrDefault(product => product.Equals(installedNode));
                if (mergedProduct != null)
                {
                    // Equality decides the match; the installed node's children are merged into
                    // the fresh copy, not into the provider's product.
                    DataModelHelper.MergeTreeNodes(mergedProduct, installedNode.Children);
                }
                else
                {
                    // An installed product with no provider counterpart is added as the same
                    // instance, not as a copy.
                    mergedList.Add(installedNode);
                }
            }

            return mergedList;
        }

        /// <summary>
        /// Handles the <see cref="IDataProviderManager.OnProviderStatusChanged"/> event.
        /// </summary>
        private void OnProviderStatusChanged(DataProviderStatusEventArgs e)
        {
            // Only set our state to updating when the new provider is valid
            if (e.DataProvider != null)
            {
                // For a non-null provider the rebuild below clears the flag again before this
                // method returns. A null provider leaves the flag unchanged.
                IsUpdatingProviderProducts = true;
            }

            logger.Info("Received provider status changed event.");
            logger.Info("Invoking provider product model creation and validation...");
            InvokeModelCreationAndValidation(e.DataProvider);

            logger.Info("Raising the data model changed event...");
            // PackageDb is the one built from the most recent non-null provider.
            int providerProductsCount = PackageDb.ProductCount;
            int providerPackagesCount = ProviderProducts.Sum(p => p.AllPackages.Count());
            logger.Info($"Sending {providerProductsCount} provider products with {providerPackagesCount} provider packages.");

            // Install state service needs some time to gather installed packages - run in background thread
            Task.Run(() =>
            {
                // Wait until installation status of all installed packages is determined
                installedProductsManager.WaitUntilInitializationCompleted();

                int installedProductsCount = InstalledProducts.Count();
                int installedPackagesCount = InstalledProducts.Sum(p => p.AllPackages.Count());
                logger.Info($"Sending {installedProductsCount} installed products with {installedPackagesCount} installed packages.");

                // The snapshot is refreshed only after installed products are known, because
                // IsSharedComponent depends on each version's IsInstalled state.
                ResetAllPackagesList();

                DataModelEventArgs eventArgs = new(e.DataProvider, ProviderProducts, InstalledProducts, AllProducts);
                // The dispatcher is obtained on the background thread running this task, and the
                // event is published through it.
                Dispatcher.CurrentDispatcher?.Invoke(() => GetEvent<DataModelChangedEvent>().Publish(eventArgs));
            });
        }

        private void InvokeModelCreationAndValidation(IDataProvider dataProvider)
        {
            // A null provider leaves PackageDb, ProviderProducts and OwnProduct at their previous
            // values.
            if (dataProvider != null)
            {
                IsUpdatingProviderProducts = true;
                PackageDb = new PackageDbDataModel(dataProvider.PackageDb, dataProvider.Provider);
                // The list is cleared and refilled in place, so the ProviderProducts instance
                // exposed to callers stays the same.
                ProviderProducts.Clear();

                // Check own package for validity. If it is not valid, do not use it.
                if (PackageDb.OwnProduct != null)
                {
                    // First throws if the own product has no packages, so the own product must
                    // hold at least one.
                    PackageDataModel ownPackage = PackageDb.OwnProduct.AllPackages.First();
                    if (ownPackage.IsValid())
                    {
                        logger.Info($"Found valid own package '{ownPackage.Id}' ({ownPackage.Version}) in provider products.");
                        OwnProduct = PackageDb.OwnProduct;
                    }
                }

                foreach (ProductDataModel product in PackageDb.Products)
                {
                    // Both counts feed only the log line; every product is added regardless of how
                    // many of its packages are valid.
                    int validPackages = product.AllPackages.Count(package => package.IsValid());
                    int invalidPackages = product.AllPackages.Count(package => !package.IsValid());
                    logger.Info($"Adding provider product '{product.Name}' (valid packages: {validPackages}, invalid packages: {invalidPackages}).");
                    ProviderProducts.Add(product);
                }

                // ToList takes the invalid products out first, because removing from
                // ProviderProducts while its Where query is still being enumerated would break the
                // enumeration.
                List<ProductDataModel> invalidProducts = ProviderProducts.Where(p => !p.IsValid()).ToList();
                invalidProducts.ForEach(p => logger.Error("Validation of product model failed! Removing product '" + p.Name + "' from list!"));
                invalidProducts.ForEach(p => ProviderProducts.Remove(p));

                int providerPackagesCount = ProviderProducts.Sum(p => p.AllPackages.Count());
                logger.Info($"Validated the provider product model. Now having {ProviderProducts.Count} provider products and {providerPackagesCount} provider packages.");

                // The flag drops only after invalid products are removed, so while it is true
                // ProviderProducts may still be incomplete.
                IsUpdatingProviderProducts = false;
            }
        }

        private TEventType GetEvent<TEventType>()
          where TEventType : EventBase, new()
        {
            return eventBus.GetEvent<TEventType>();
        }
    }
}
