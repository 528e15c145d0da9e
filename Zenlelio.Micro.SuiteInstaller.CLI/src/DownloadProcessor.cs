/*
 * Downloads packages for offline installation. It resolves the packages and products named on the
 * command line against the package database. It merges their prerequisite graphs, together with
 * the installer's own product, into one download list and drops any package named for removal. It
 * then runs the offline database, customization config, file preparation and verification stages
 * in that order. Package lookup checks the own product first and then each provider product.
 */
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Action;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
    class DownloadProcessor : Processor
    {
        /// <summary>
        /// One static logger for all instances; it receives exceptions from failed package lookups.
        /// </summary>
        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly DownloadOptions options;
        /// <summary>
        /// Set built with PackageDataModelComparer, so two models that comparer treats as equal are
        /// queued once.
        /// </summary>
        private readonly HashSet<PackageDataModel> packages;
        /// <summary>
        /// Uses default equality; filled from the requested products, and the latest own product
        /// version is added later.
        /// </summary>
        private readonly HashSet<ProductVersionDataModel> productVersions = [];

        public DownloadProcessor(DownloadOptions downloadOptions)
        {
            options = downloadOptions;
            // Provider and download path are passed to UserSettings here, before DownloadProducts
            // loads the package database.
            UserSettings.SetCommandLineOptions(downloadOptions.Provider, downloadOptions.DownloadPath);

            var comparer = new PackageDataModelComparer();
            packages = new HashSet<PackageDataModel>(comparer);

            OutputWriter.WriteInfo("Downloading packages for offline installation\n");
            OutputWriter.WriteInfo("Download folder: " + downloadOptions.DownloadPath + "\n");
        }

        public override string UseCase => StringResources.Download;

        /// <summary>
        /// Each guard or stage returns its own ResultCode and stops the run at the first failure,
        /// so later stages never run after an earlier one fails.
        /// </summary>
        public async Task<ResultCode> DownloadProducts()
        {
            // BypassZenlelioId lets the download proceed without authentication.
            if (!AuthenticationManager.IsAuthenticated && !options.BypassZenlelioId)
            {
                OutputWriter.WriteError("Not authenticated! You have to authenticate first in ZenlelioMicroscopyInstaller.");
                return ResultCode.NotAuthenticated;
            }

            if (!await LoadPackageDb(options.Provider))
            {
                OutputWriter.WriteError("Package database could not be loaded. Aborted");
                return ResultCode.NoPackageDatabase;
            }

            // Add separetly specified packages manually to download queue:
            foreach (string packageVersionWithId in options.Packages)
            {
                // An unresolved package is only reported and the run goes on, whereas an
                // unresolved product below aborts with ProductVersionNotFound.
                PackageDataModel? packageDataModel = FindPackage(packageVersionWithId);
                if (packageDataModel == null)
                {
                    OutputWriter.WriteError("Package '" + packageVersionWithId + "' not found.");
                }
                else
                {
                    packages.Add(packageDataModel);
                }
            }

            foreach (string productVersionWithId in options.Products)
            {
                ProductVersionDataModel? productVersionDataModel = GetProductVersionForDownload(productVersionWithId);
                if (productVersionDataModel == null)
                {
                    OutputWriter.WriteError("Product " + productVersionWithId + " could not be found in package database.");
                    return ResultCode.ProductVersionNotFound;
                }

                productVersions.Add(productVersionDataModel);
            }

            Directory.CreateDirectory(options.DownloadPath);

            // For offline installation always use the Setup.exe from Download Target, since it acts as the new Installer!
            ExternalCommands.RetrieveSetupExeToDownloadTarget(PathExtension.JoinPath(options.DownloadPath, "Setup.exe"));

            OutputWriter.WriteInfo("\nDownloading products:");

            // Collects the own product's graph and each requested product's selection graph into
            // one merged graph.
            var packageGraph = new PackageGraph();

            // Always include our own product. For this level, don't consider version :
            var ownProduct = DataModelService.OwnProduct;
            if (ownProduct != null)
            {
                PackageGraph ownPackageGraph = BuildInstallationGraph(DataModelService.OwnProduct?.AllPackages);
                packageGraph.Add(ownPackageGraph);

                // Only the highest version of the own product is added, whatever version was
                // requested for it.
                productVersions.Add(ownProduct.Versions.MaxBy(p => p.Version));
            }

            // The same set goes to GetSelectedPackages on every iteration, so it builds up across
            // all product versions.
            HashSet<string> alreadyAddedPackages = new();

            // Raw command-line package strings, compared after the loop with the entries in
            // alreadyAddedPackages.
            HashSet<string> packageIdsToInstall = new(options.Packages);
            foreach (ProductVersionDataModel productVersion in productVersions)
            {
                OutputWriter.WriteInfo($"  - {productVersion.Product} {productVersion.Version}");

                var selectedPackages = GetSelectedPackages(productVersion, options.Packages, alreadyAddedPackages, options.All);
                PackageGraph graph = BuildInstallationGraph(selectedPackages);
                packageGraph.Add(graph);
            }

            // Reports each requested package string absent from alreadyAddedPackages; nothing is
            // aborted.
            foreach (string notFoundPackageId in packageIdsToInstall.Except(alreadyAddedPackages))
            {
                OutputWriter.WriteError("Package" + " " + notFoundPackageId + " " + "not found");
            }


            foreach (PackageDataModel item in packageGraph)
            {
                // Packages that PackagePreparationService reports as already downloading are left
                // out of the queue.
                if (!PackagePreparationService.IsDownloading(item))
                {
                    packages.Add(item);
                }
            }

            // A list copy so entries can be removed by index while the set stays unchanged.
            var packagesToDownload = packages.ToList();
            List<PackageDataModel> packagesToRemove = GetPackagesToRemove();

            // Walks backwards so RemoveAt does not shift entries not yet visited; with [A,B,C] and
            // B removed at index 1, A is still found at index 0 next.
            for (int i = packagesToDownload.Count - 1; i >= 0; i--)
            {
                var package = packagesToDownload[i];
                // Matches on Id and Version only, not through the comparer used by the packages
                // set.
                if (packagesToRemove.Any(r => r.Id == package.Id && r.Version == package.Version))
                {
                    packagesToDownload.RemoveAt(i);
                }
            }
            WritePackageList(packagesToDownload, "download");
            WritePackageList(packagesToRemove, "remove");

            if (!new OfflineDbAction().Execute())
            {
                OutputWriter.WriteError("Offline database creation stage failed, installation aborted");
                return ResultCode.OfflineDbFailed;
            }

            if (!new CopyCustomizationConfigAction().Execute())
            {
                OutputWriter.WriteError("Copy customization config stage failed, installation aborted");
                return ResultCode.CopyCustomizationConfigFailed;
            }

            // Receives both the filtered download list and the removal list.
            if (!ExecuteStage(Stage.PrepareFiles, packagesToDownload, true, packagesToRemove))
            {
                OutputWriter.WriteError("File preparation stage failed, installation aborted");
                return ResultCode.FilePreparationStageFailed;
            }

            if (!VerifyPackages(packagesToDownload, options.SkipVerification))
            {
                OutputWriter.WriteError("Package verification failed.");
                return ResultCode.FilePreparationStageFailed;
            }

            OutputWriter.WriteSuccess("Download of all packages successful");
            return ResultCode.Success;
        }

        /// <summary>
        /// Resolves each Remove entry through FindPackage; entries that cannot be resolved are
        /// dropped without a message.
        /// </summary>
        private List<PackageDataModel> GetPackagesToRemove()
        {
            var packagesToRemove = new List<PackageDataModel>();
            foreach (string packageVersionWithId in options.Remove)
            {
                var package = FindPackage(packageVersionWithId);
                if (package != null)
                {
                    packagesToRemove.Add(package);
                }
            }
            return packagesToRemove;
        }

        /// <summary>
        /// Search order is the own product first, then the provider products in enumeration order.
        /// With a version, only an exact Id and Version match counts. Without one, each product's
        /// highest version of that Id is taken, and the first product holding the Id wins. If
        /// product X lists P 1.0 and a later product Y lists P 2.0, the result is 1.0. Any
        /// exception is written out and logged, and null is returned.
        /// </summary>
        private PackageDataModel? FindPackage(string packageVersionWithId)
        {
            try
            {
                // packageVersion comes back null when the input carries no version, which selects
                // the latest-version branch below.
                SeperateIdAndVersion(packageVersionWithId, out string packageId, out Version? packageVersion);

                PackageDataModel? package = FindPackageInOwnProduct(packageId, packageVersion);
                if (package != null)
                {
                    return package;
                }

                if (packageVersion != null)
                {
                    // Give specific version priority. Search in ALL available products:
                    foreach (ProductDataModel product in DataModelService.ProviderProducts)
                    {
                        package = product.AllPackages
                            .FirstOrDefault(p => p.Id == packageId && p.Version == packageVersion);
                        if (package != null)
                        {
                            return package;
                        }
                    }
                }
                else
                {
                    // No specific version given, take any (latest...)
                    foreach (ProductDataModel product in DataModelService.ProviderProducts)
                    {
                        package = product.AllPackages.OrderByDescending(p => p.Version)
                            .FirstOrDefault(p => p.Id == packageId);
                        if (package != null)
                        {
                            return package;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                OutputWriter.WriteError("Could not find package " + packageVersionWithId + ". Exception: " + e.Message);
                logger.Error(e);
            }
            return null;
        }

        /// <summary>
        /// The predicate accepts every prerequisite, so each selected package brings its whole
        /// prerequisite graph into the result.
        /// </summary>
        protected override PackageGraph BuildInstallationGraph(IEnumerable<PackageDataModel> selectedPackages)
        {
            var graph = new PackageGraph();
            //Build package graph and process prerequisites
            foreach (PackageDataModel package in selectedPackages)
            {
                PackageGraph newGraph = package.GetPrerequisiteGraph(_ => true);
                graph.Add(newGraph);
            }

            return graph;
        }

        /// <summary>
        /// Returns null when there is no own product. Otherwise it returns the exact version match,
        /// or the highest version with that Id.
        /// </summary>
        private PackageDataModel? FindPackageInOwnProduct(string packageId, Version? packageVersion)
        {
            var ownProduct = DataModelService.OwnProduct;
            if (ownProduct != null)
            {
                PackageDataModel? package = packageVersion != null
                    ? ownProduct.AllPackages.FirstOrDefault(p => p.Id == packageId && p.Version == packageVersion)
                    : ownProduct.AllPackages.OrderByDescending(p => p.Version)
                    .FirstOrDefault(p => p.Id == packageId);

                return package;
            }
            return null;
        }

        /// <summary>
        /// Only the own product is resolved here. Any other product id goes to GetProductVersion
        /// with the original string.
        /// </summary>
        private ProductVersionDataModel? GetProductVersionForDownload(string productVersionWithId)
        {
            SeperateIdAndVersion(productVersionWithId, out string productId, out Version? productVersion);

            ProductDataModel? product = DataModelService.OwnProduct;
            // The id check here ignores case, while the version lookups below compare p.Id to
            // productId with ==.
            if (product != null && DataModelService.OwnProduct.Id.Equals(productId, StringComparison.InvariantCultureIgnoreCase))
            {
                if (productVersion != null)
                {
                    return product.Versions.FirstOrDefault(p => p.Id == productId && p.Version == productVersion);
                }
                else
                {
                    // No specific version given, take latest
                    return product.Versions.OrderByDescending(p => p.Version).FirstOrDefault(p => p.Id == productId);
                }
            }

            // Also reached when the own product exists but has a different id.
            return GetProductVersion(productVersionWithId);
        }
    }
}
