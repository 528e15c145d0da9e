/*
 * Tracks installed products as a tree of product, version, category and package, held in
 * InstalledProducts and mirrored in a JSON file under the user's installations directory.
 * Initialize reloads that tree from the file and then signals waiters. Install and uninstall
 * requests run as jobs that are remembered until a completion event for them arrives. On a
 * successful completion the tree is updated, the whole file is rewritten from it, the history
 * service is told, and a follow-up event is published. Callers that need the loaded list can block
 * on WaitUntilInitializationCompleted.
 */
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Job;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.Core.Managers
{
    public class InstalledProductsManager : IInstalledProductsManager
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly IFileSystemEx fileSystem;

        private readonly IEventBus eventBus;
        private readonly IHistoryService historyService;
        private readonly IUserSettings userSettings;

        /// <summary>
        /// Guards isInitialized together with the reset and set of initializationCompleted, so the
        /// flag and the event always change as a pair.
        /// </summary>
        private readonly object syncRoot = new object();
        private bool isInitialized;
        /// <summary>
        /// Set when reading the products file throws; the next write copies the old file aside
        /// before overwriting it, then clears this flag.
        /// </summary>
        private bool productsFileUnreadable;
        /// <summary>
        /// Jobs started by InvokeNewJob that have not completed yet. Both the subscription filter
        /// and OnJobCompletion check membership here, so completions of jobs started elsewhere are
        /// ignored.
        /// </summary>
        private readonly List<Job.Job> pendingJobs = [];

        /// <summary>
        /// Starts unsignalled, so waiters block until the first Initialize finishes.
        /// </summary>
        private readonly ManualResetEvent initializationCompleted = new ManualResetEvent(false);

        public InstalledProductsManager(IFileSystemEx filesystem, IHistoryService historyService, IUserSettings userSettings)
        {
            fileSystem = filesystem;
            this.historyService = historyService;
            this.userSettings = userSettings;
            InstalledProducts = [];

            eventBus = ServiceLocator.GetInstance<IEventBus>();
            // The filter passes only events whose job is in pendingJobs.
            eventBus.GetEvent<JobCompletionEvent>().Subscribe(OnJobCompletion,
            j => pendingJobs.Contains(j.Job));
        }

        public List<ProductDataModel> InstalledProducts { get; }
        private string ProductsFileName => "ZenlelioMicroscopyInstaller.Products.json";

        public Guid InvokeInstall(string downloadDirectory, PackageDataModel package)
        {
            return InvokeNewJob(new InstallJob(downloadDirectory, package));
        }

        public Guid InvokeUninstall(string downloadDirectory, PackageDataModel package)
        {
            return InvokeNewJob(new UninstallJob(downloadDirectory, package));
        }

        /// <summary>
        /// Clearing the flag and resetting the event before the reload makes
        /// WaitUntilInitializationCompleted block while the list is refilled. Waiters are released
        /// after the read whether it succeeded or failed, since ReadInstalledProductsFile catches
        /// its own exceptions.
        /// </summary>
        public void Initialize()
        {
            lock (syncRoot)
            {
                isInitialized = false;
                initializationCompleted.Reset();
            }

            // Clearing first stops a repeated Initialize from adding the file's products a second
            // time.
            InstalledProducts.Clear();
            ReadInstalledProductsFile();

            lock (syncRoot)
            {
                isInitialized = true;
                initializationCompleted.Set();
            }
        }

        /// <summary>
        /// Returns at once once loaded; otherwise blocks until Initialize signals. Because this is
        /// a ManualResetEvent, one Set releases every waiter.
        /// </summary>
        public void WaitUntilInitializationCompleted()
        {
            lock (syncRoot)
            {
                if (isInitialized)
                {
                    return;
                }
            }

            // Waits outside the lock so Initialize can take the lock to set the event. If Set
            // happened after the check above, the manual-reset event stays signalled and WaitOne
            // returns at once.
            initializationCompleted.WaitOne();
        }

        private Guid InvokeNewJob(Job.Job job)
        {
            // Added before Invoke, so a completion published by the job already passes the
            // subscription filter.
            pendingJobs.Add(job);

            job.Invoke();

            return job.Id;
        }

        /// <summary>
        /// A failed job is only logged, reported and dropped from pendingJobs. The tree and file
        /// change only when the job succeeded and the package's IsInstalled state agrees with the
        /// job kind; an InstallJob whose package still reports not installed changes nothing.
        /// </summary>
        private void OnJobCompletion(JobResult jobResult)
        {
            var job = jobResult.Job;

            if (pendingJobs.Contains(job))
            {
                var logMessage = $"Job ({job.Package.Id} {job.Package.Version}) reported completion (Result: {jobResult})";
                logger.Info(logMessage);
                TelemetryHelper.ReportInstallationComplete(job, jobResult);

                if (jobResult.Success)
                {
                    if (job is InstallJob && job.Package.IsInstalled)
                    {
                        UpdateInstalledProducts(job.Package);
                    }
                    else if (job is UninstallJob && !job.Package.IsInstalled)
                    {
                        UpdateUninstalledProducts(job.Package);
                    }
                }

                pendingJobs.Remove(job);
                // Published for every pending job that completes, whether it succeeded or not.
                eventBus.GetEvent<PostInstallationJobCompletionEvent>().Publish();
            }
        }

        /// <summary>
        /// Finds the matching product, version and category through BelongsTo, removes the package,
        /// then prunes upward. For example, removing the last package of a version's only category,
        /// when the product has another version, drops that category and version but keeps the
        /// product. If no category matches, the tree stays unchanged, but the file is still
        /// rewritten and the uninstall is still recorded.
        /// </summary>
        private void UpdateUninstalledProducts(PackageDataModel package)
        {
            var productDataModel = InstalledProducts.FirstOrDefault(package.BelongsTo);
            var productVersionDataModel = productDataModel?.Versions.FirstOrDefault(package.BelongsTo);
            var categoryDataModel = productVersionDataModel?.Categories.FirstOrDefault(package.BelongsTo);
            if (categoryDataModel is not null)
            {
                categoryDataModel.RemovePackage(package);
                if (!categoryDataModel.Packages.Any())
                {
                    productVersionDataModel!.RemoveCategory(categoryDataModel);
                }
                if (!productVersionDataModel!.Categories.Any())
                {
                    productDataModel!.Versions.Remove(productVersionDataModel);
                }
                if (!productDataModel!.Versions.Any())
                {
                    InstalledProducts.Remove(productDataModel);
                }
            }

            WriteInstalledProductsFile();
            historyService.WriteUninstallInfo(package);
        }

        /// <summary>
        /// Finds or creates each level of the tree in turn, then adds the package unless its
        /// category already holds one with the same Id and Version, so repeating an install does
        /// not duplicate it.
        /// </summary>
        private void UpdateInstalledProducts(PackageDataModel package)
        {

            // Built up front so a new product and its first version share one object graph; it is
            // only used where no matching entry exists yet, and starts without categories.
            var temp = new ProductVersionDataModel(new ProductDataModel(package.Category.ProductVersion.Product), package.Category.ProductVersion);
            var productDataModel = InstalledProducts.FirstOrDefault(package.BelongsTo);
            if (productDataModel == null)
            {
                productDataModel = temp.Product;
                InstalledProducts.Add(productDataModel);
            }

            var productVersionDataModel = productDataModel.Versions.FirstOrDefault(package.BelongsTo);
            if (productVersionDataModel == null)
            {
                productVersionDataModel = temp;
                productDataModel.Versions.Add(productVersionDataModel);
            }

            var categoryDataModel = productVersionDataModel.Categories.FirstOrDefault(package.BelongsTo);
            if (categoryDataModel == null)
            {
                categoryDataModel = CreateCategory(package);
                productVersionDataModel.Categories.Add(categoryDataModel);
            }

            // For a category just made by CreateCategory, this finds the package already there, so
            // it is not added twice.
            if (categoryDataModel.Packages.FirstOrDefault(p => p.Id == package.Id && p.Version == package.Version) == null)
            {
                categoryDataModel.AddPackage(package);
            }

            WriteInstalledProductsFile();
            historyService.WriteInstallInfo(package);
        }

        private CategoryDataModel CreateCategory(PackageDataModel package)
        {
            var categoryMetaData = package.Category;

            var category = new CategoryDataModel(categoryMetaData);
            // A new category starts with only the package being installed.
            category.AddPackage(package);
            return category;
        }
        private void ReadInstalledProductsFile()
        {
            // The same path, InstallationsDirectory joined with the fixed file name, is used by
            // WriteInstalledProductsFile.
            string installedProductsFile = PathExtension.JoinPath(userSettings.InstallationsDirectory, ProductsFileName);
            try
            {
                // A missing file leaves the list empty, as on a first run. Read or parse failures
                // are logged and reported, and the unreadable file is kept aside at the next write.
                if (fileSystem.File.Exists(installedProductsFile))
                {
                    var fileContent = fileSystem.File.ReadAllText(installedProductsFile);
                    var metadata = new PackageDbDataModel(new PackageDbSerializer().DeserializeDatabase(fileContent), null);
                    InstalledProducts.AddRange(metadata.Products);
                    logger.Info($"Loaded {InstalledProducts.Count} installed products with {InstalledProducts.Sum(p => p.AllPackages.Count())} packages from '{installedProductsFile}'.");
                }
            }
            catch (Exception e)
            {
                productsFileUnreadable = true;
                TelemetryHelper.ReportException(e);
                logger.Error("Exception occurred when reading installed products file '" + installedProductsFile + "'", e);
            }
        }
        private void WriteInstalledProductsFile()
        {
            var directory = userSettings.InstallationsDirectory;
            var packagePath = PathExtension.JoinPath(directory, ProductsFileName);
            try
            {
                // Products are flattened to one metadata entry per installed version, so a product
                // with two installed versions is written as two entries.
                var packageDb = new Base.Metadata.V2.PackageDbMetadata()
                {
                    Products = InstalledProducts.SelectMany(p => p.Versions).Select(p => p.ToProductMetaData()).ToList(),
                };
                var json = new PackageDbSerializer().SerializeDatabase(packageDb);
                // Needed on a first write, when the installations directory may not exist yet.
                fileSystem.Directory.CreateDirectory(directory);
                var numProducts = packageDb.Products.Count;
                var numPackages = packageDb.Products.Sum(p => p.GetPackages().Count());
                logger.Info($"Writing {numProducts} installed products with {numPackages} packages to '{packagePath}'.");
                if (productsFileUnreadable)
                {
                    // The records of a file that could not be read are kept, not overwritten.
                    fileSystem.File.Copy(packagePath, packagePath + ".unreadable", true);
                    // Cleared only after the copy succeeds. If Copy throws, the catch skips the
                    // write, so the old file stays in place and the copy is tried again on the
                    // next write.
                    productsFileUnreadable = false;
                }
                fileSystem.File.WriteAllText(packagePath, json);
            }
            catch (Exception e)
            {
                TelemetryHelper.ReportException(e);
                logger.Error("Exception occurred when writing installed products file '" + packagePath + "'", e);
            }
        }
    }
}
