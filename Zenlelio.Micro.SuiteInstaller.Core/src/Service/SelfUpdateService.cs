/*
 * Decides whether the installer itself must be updated, and drives that update. The installed
 * version is read once at construction, from Version.txt in the user settings directory or
 * otherwise from the application environment. The required version comes from the first package of
 * the own product in the data model. Every DataModelChangedEvent triggers a check that publishes
 * SelfUpdateRequiredEvent unless the update was postponed. StartSelfUpdate either starts a
 * provisioning job, and then lets OnJobCompletion start the installation once the
 * JobCompletionEvent for CurrentUpdateJobId arrives, or it starts the installation directly. The
 * installationStarted flag keeps the installation from being started twice. UpdatePrerequisites
 * gathers the own product's uninstalled prerequisites and hands them to the progress view.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;

using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Job;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class SelfUpdateService : ISelfUpdateService
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly IDataModelService dataModelService;
        private readonly INavigationService navigationService;

        private readonly IInstalledProductsManager installedProductsManager;
        private readonly IPackagePreparationService packagePreparationMgr;

        private readonly ProgressViewModel progressViewModel;
        private readonly IUserSettings userSettings;

        /// <summary>
        /// This item is set by StartSelfUpdate, and its package is what OnJobCompletion installs
        /// after a download. It stays null until StartSelfUpdate finds an own package.
        /// </summary>
        private ProgressItemVm progressItemDisplayModel;
        /// <summary>
        /// Guards against starting the installation twice. It is only reset when a job completes
        /// without success.
        /// </summary>
        private bool installationStarted;

        public SelfUpdateService(
            IDataModelService dataModelService,
            IInstalledProductsManager installedProductsManager,
            IPackagePreparationService packagePreparationMgr,
            IFileSystemEx fileSystem,
            IPersistenceManager persistenceManager,
            INavigationService navigationService,
            ProgressViewModel progressViewModel,
            IUserSettings userSettings)
        {
            this.dataModelService = dataModelService;
            this.installedProductsManager = installedProductsManager;
            this.packagePreparationMgr = packagePreparationMgr;
            this.navigationService = navigationService;
            this.progressViewModel = progressViewModel;
            this.userSettings = userSettings;

            // Read once here, so the value does not change during the session, even after an
            // installation.
            InstalledVersion = ReadVersion(fileSystem, persistenceManager);

            var eventBus = ServiceLocator.GetInstance<IEventBus>();
            // The filter is evaluated when each event arrives, so only the job whose id is
            // currently stored is handled. Once the id is Guid.Empty, matching depends on the
            // event's job id.
            eventBus.GetEvent<JobCompletionEvent>().Subscribe(OnJobCompletion, e => e.Job.Id == CurrentUpdateJobId);
            // PublisherThread runs the check synchronously on the thread that publishes the
            // change.
            eventBus.GetEvent<DataModelChangedEvent>()
                .Subscribe(CheckForSelfUpdate, ThreadOption.PublisherThread);
        }

        public Guid CurrentUpdateJobId { get; private set; }

        public Version InstalledVersion { get; }

        public Version RequiredVersion => this.dataModelService.OwnProduct?.AllPackages.FirstOrDefault()?.Version
                                          ?? new Version("0.0.0.0");

        public string? ReleaseNotesUrl => this.dataModelService.OwnProduct is null ? null : this.dataModelService.OwnProduct.InfoUrl;

        /// <summary>
        /// The check is recomputed, and logged, on every read.
        /// </summary>
        public bool IsSelfUpdateRequired => CheckIsSelfUpdateRequired();

        public bool IsSelfUpdatePostponed { get; private set; }

        public bool IsOwnPackageFound => dataModelService.OwnProduct is not null;

        public void StartSelfUpdate()
        {
            var ownPackage = this.dataModelService.OwnProduct?.AllPackages.FirstOrDefault();
            if (ownPackage is null)
            {
                logger.Info("Self update package does not exist. Aborting self update.");
                return;
            }

            // The progress item is created before the branch because OnJobCompletion later reads
            // its Package to install after a download.
            this.progressItemDisplayModel = new ProgressItemVm(
                Stage.PrepareFiles,
                ownPackage,
                this.userSettings.DownloadDirectory,
                ownPackage.DownloadData.FileName,
                0,
                ActionType.Add)
            {
                ProgressState = ProgressState.InProgress,
                ToolTip = ownPackage.DownloadData.FileName
            };

            // When a download is needed, only the provisioning job starts here, and its id is
            // stored so that OnJobCompletion continues with the installation.
            if (this.packagePreparationMgr.DownloadRequired(ownPackage, true))
            {
                logger.Info("Invoke provision of self update package...");
                this.CurrentUpdateJobId = this.packagePreparationMgr.InvokeProvision(
                    this.userSettings.DownloadDirectory,
                    ownPackage,
                    "Self update");
            }
            else if (!this.installationStarted)
            {
                this.installationStarted = true;
                logger.Info("Invoke installation of self update package without download...");
                this.CurrentUpdateJobId = this.installedProductsManager.InvokeInstall(
                    this.userSettings.DownloadDirectory,
                    this.progressItemDisplayModel.Package);
            }

            // Every path that gets past the package check clears a postponement.
            this.IsSelfUpdatePostponed = false;
        }

        public bool UpdatePrerequisites()
        {
            if (userSettings.OfflineMode)
            {
                // Installation requirements cannot be installed in offline mode.
                return false;
            }

            // The own product is dereferenced below, so the method stops here without it.
            if (!IsOwnPackageFound)
            {
                logger.Warn("No MISADEX own package found! MISADEX prerequisite check terminated.");
                return false;
            }

            var prerequisitesForSelfUpdate = new PackageGraph();
            // Only packages that are not installed contribute, and the predicate keeps only their
            // uninstalled prerequisites.
            var uninstalledPackages = this.dataModelService.OwnProduct.AllPackages.Where(p => !p.IsInstalled);
            foreach (var package in uninstalledPackages)
            {
                var packagePrerequisites = package.GetPrerequisiteGraph(p => !p.IsInstalled);
                prerequisitesForSelfUpdate.Add(packagePrerequisites);
            }

            // When nothing is missing, the method returns false and no navigation happens.
            if (prerequisitesForSelfUpdate.IsEmpty)
            {
                logger.Info("No uninstalled MISADEX prerequisites found. MISADEX prerequisite check finished.");
                return false;
            }

            var packagesToProvision = new List<PackageDataModel>();
            var allPrerequisitesForUpdate = new List<PackageDataModel>();

            foreach (var package in prerequisitesForSelfUpdate)
            {
                logger.Info($"MISADEX prerequisite package {package.Id} must be installed.");

                // A package already downloading, or one whose download data equals a listed
                // package, is not provisioned again, but it is still added to the installation
                // list. Example: two prerequisites sharing one download give one download and two
                // install entries.
                var isDownloading = packagePreparationMgr.IsDownloading(package);
                var isAlreadyListed = packagesToProvision.Any(p => p.DownloadData.IsEqual(package.DownloadData));
                if (!isDownloading && !isAlreadyListed)
                {
                    // The (same) package is neither downloading nor listed yet --> add it to the list of packages to download.
                    packagesToProvision.Add(package);
                }

                allPrerequisitesForUpdate.Add(package);
            }

            // Sorted by package type in descending order. OrderByDescending is stable, so packages
            // of the same type keep the graph's order.
            var prerequisitesListOrdered = allPrerequisitesForUpdate
                .OrderByDescending(p => p.PackageMetadata.PackageType).ToList();

            this.progressViewModel.SetupMisadexComponentInstallation(
                this.userSettings.DownloadDirectory,
                packagesToProvision,
                prerequisitesListOrdered);
            navigationService.NavigateTo("ProgressViewModel");
            // True means the progress view was set up and shown.
            return true;
        }

        public void PostponeSelfUpdate()
        {
            logger.Info("Postpone self update!");
            // While this flag is set, data model changes no longer publish
            // SelfUpdateRequiredEvent. StartSelfUpdate clears it.
            IsSelfUpdatePostponed = true;
            ServiceLocator.GetInstance<IEventBus>().GetEvent<SelfUpdatePostponedEvent>().Publish();
        }

        private static Version ReadVersion(IFileSystemEx fileSystem, IPersistenceManager persistenceManager)
        {
            var filePath = persistenceManager.UserSettingsDirectory.JoinPath("Version.txt");
            // The file text is trimmed before parsing. A missing file or unparsable content falls
            // back to the application's own version.
            if (fileSystem.File.Exists(filePath) && Version.TryParse(fileSystem.File.ReadAllText(filePath).Trim(), out var version))
            {
                return version;
            }

            return ApplicationEnvironment.GetVersion();
        }

        private void CheckForSelfUpdate(DataModelEventArgs e)
        {
            if (IsSelfUpdateRequired && !IsSelfUpdatePostponed)
            {
                ServiceLocator.GetInstance<IEventBus>().GetEvent<SelfUpdateRequiredEvent>().Publish();
            }
        }

        private bool CheckIsSelfUpdateRequired()
        {
            Version currentVersion = InstalledVersion;
            Version updateVersion = this.RequiredVersion;
            // Only a strictly lower installed version requires an update. Equal or higher versions
            // do not.
            if (InstalledVersion < updateVersion)
            {
                logger.Info($"Self update is required ({currentVersion} --> {updateVersion})!");
                return true;
            }

            logger.Info(IsOwnPackageFound
                ? $"Self update is not required (Installed Version: {currentVersion}, Required Version: {updateVersion})!"
                : "Self update is not required (MISADEX package not found)!");
            return false;
        }

        /// <summary>
        /// Handles completion of whichever job id is stored, which is either a provisioning job or
        /// an installation job.
        /// </summary>
        private void OnJobCompletion(JobResult result)
        {
            // A failed job, or a missing progress item, is logged as a failed download. Resetting
            // installationStarted lets a later StartSelfUpdate try again.
            if (this.progressItemDisplayModel == null || !result.Success)
            {
                logger.Info($"Download of self update package failed with error: {result.ErrorInfo}. Aborting self update!");
                this.installationStarted = false;
            }
            else
            {
                // After a successful download the installation is started once, using the package
                // from the progress item.
                if (!this.installationStarted)
                {
                    this.installationStarted = true;
                    logger.Info("Invoke installation of self update after download...");
                    this.CurrentUpdateJobId = this.installedProductsManager.InvokeInstall(
                        this.userSettings.DownloadDirectory,
                        this.progressItemDisplayModel.Package);
                }
            }

            // This runs after both branches, so the id is Guid.Empty when the handler returns,
            // even right after an installation job id was stored.
            CurrentUpdateJobId = Guid.Empty;
        }
    }
}
