/*
 * Runs the installer's offline-mode screen. It builds a tree of product, version and package view
 * models from the active provider's products and marks which packages must be downloaded into, or
 * deleted from, a chosen offline folder. It then hands those package sets to the progress view
 * model. Start, a data-model change and a postponed self-update each schedule UpdateViewModels on
 * a worker thread. That method filters the products, initialises their view models in parallel and
 * then runs VerifyPackages to check the files already in the folder. A new refresh cancels a
 * running build or verification through two shared cancellation token sources. IsLoading,
 * IsVerifying and IsVerificationFinished gate the commands and the disk-space calculation. The
 * tree calls back into this class through CreateVm and SetNodeProperties, and DiskSpaceVm calls
 * back through DownloadDirectory and GetRequiredDiskSpace.
 */
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Customization;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Service;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    /// <summary>
    /// Acts as the tree qualifier for every node it builds, deciding which nodes exist and how
    /// their check and mark flags are set. It also acts as the disk-space controller that
    /// DiskSpaceVm queries for the target folder and the byte count still to download.
    /// </summary>
    public class OfflineModeViewModel : ViewModelBase, ITreeNodeQualifier, IDiskSpaceController
    {
        public const string Id = "OfflineModeViewModel";

        private static readonly ILog logger = LoggerFactory.GetLogger();
        private readonly IDataModelService dataModelService;
        private readonly INavigationService navigationService;
        private readonly IPackagePreparationService packagePreparationService;
        private readonly IUserSettings userSettings;
        private readonly ProgressViewModel progressViewModel;
        private readonly IAuthenticationManager authenticationManager;
        private readonly IPersistenceManager persistenceManager;
        private readonly IOfflineRepositoryPackageFilterService offlineRepositoryPackageFilterService;
        private readonly IFileSystem fileSystem;
        private readonly IDialogService dialogService;
        private readonly ISelfUpdateService selfUpdateService;

        /// <summary>
        /// Guards the start of UpdateViewModels, so that cancelling earlier passes, checking
        /// IsLoading and queueing the UI reset happen as one step when several triggers fire at
        /// once.
        /// </summary>
        private readonly object updateViewModelLock = new object();
        /// <summary>
        /// Holds packages that failed verification while prerequisite packages are hidden. No
        /// visible node carries their warning mark, so GetPackagesToDownload unions them in
        /// directly. The set is cleared at the start of each verification.
        /// </summary>
        private readonly HashSet<PackageDataModel> failedHiddenPackages = new HashSet<PackageDataModel>();
        /// <summary>
        /// Holds the outcome of the latest folder validation in the OfflineRootFolder setter. It
        /// enables or disables every tree node and blocks the download and command-line commands
        /// when false.
        /// </summary>
        private bool downloadUriIsValid;
        /// <summary>
        /// Holds the node whose check started the current cascade. A repeated check event for that
        /// same node, raised while its children are updated, is ignored. Events for other nodes are
        /// still handled.
        /// </summary>
        private TreeNodeVm initiallyCheckedNode;
        /// <summary>
        /// Created once the product list has been rebuilt and cancelled by the next
        /// UpdateViewModels. GetPackagesToDownload passes its token into Where, so enumerating a
        /// stale tree stops and yields an empty set instead.
        /// </summary>
        private CancellationTokenSource changedDownloadableProductsTokenSource;
        /// <summary>
        /// Cancelled by SkipVerificationCommand or by the next refresh. Either way, VerifyPackages
        /// still runs its finally block and marks verification as finished.
        /// </summary>
        private CancellationTokenSource verifyDownloadableProductsTokenSource;

        public OfflineModeViewModel(
            CommonMenuVm commonMenuVm,
            INavigationService navigationService,
            IDataModelService dataModelService,
            IPackagePreparationService packagePreparationService,
            IUserSettings userSettings,
            ProgressViewModel progressViewModel,
            IAuthenticationManager authenticationManager,
            IPersistenceManager persistenceManager,
            IFileSystem fileSystem,
            IDialogService dialogService,
            ISelfUpdateService selfUpdateService,
            IOfflineRepositoryPackageFilterService offlineRepositoryPackageFilterService)
        {
            this.navigationService = navigationService;
            this.dataModelService = dataModelService;
            this.packagePreparationService = packagePreparationService;
            CommonMenuVm = commonMenuVm;
            this.userSettings = userSettings;
            this.progressViewModel = progressViewModel;
            this.authenticationManager = authenticationManager;
            this.persistenceManager = persistenceManager;
            this.fileSystem = fileSystem;
            this.dialogService = dialogService;
            this.selfUpdateService = selfUpdateService;
            this.offlineRepositoryPackageFilterService = offlineRepositoryPackageFilterService;

            // Re-queries CanExecute on login or logout, because CanExecute also switches the
            // download button text between apply and login.
            this.authenticationManager.AuthenticationChanged += (_, _) => CommandManager.InvalidateRequerySuggested();

            // DiskSpaceVm receives this instance as its controller, so its figures come from
            // DownloadDirectory and GetRequiredDiskSpace below.
            DiskSpaceVm = new DiskSpaceVm(this);

            DownloadButtonToolTip = StringResources.SelectDownloadDestination;
            DownloadableProductVms = new ObservableCollection<ProductVm>();


            // The handler runs on the publisher's thread; the heavy rebuild it triggers is pushed
            // to Task.Run.
            GetEvent<DataModelChangedEvent>().Subscribe(OnDataModelChanged, Utilities.Events.ThreadOption.PublisherThread);

            ShowSettingsCommand = new RelayCommand(_ => this.navigationService.NavigateTo(SettingsViewModel.Id));
            // CanExecute sets DownloadButtonText and DownloadButtonToolTip as a side effect, so
            // each re-query also refreshes the button's label.
            DownloadCommand = new RelayCommand(_ => Execute(), _ => CanExecute());
            SpecifyDownloadTargetCommand = new RelayCommand(_ => QueryDownloadFolder());
            InfoCommand = new RelayCommand(_ => ExternalCommands.OpenOfflineModeHelpPage());
            // Shares the download command's gate, so a command line can only be produced when a
            // download would be allowed.
            CreateCommandLineCommand = new RelayCommand(CreateCommandLine, _ => this.CanExecute());
            // Cancels only the verification pass. Checks already finished keep their warning
            // marks, and the flags set in VerifyPackages' finally block release the commands.
            SkipVerificationCommand = new RelayCommand(_ => verifyDownloadableProductsTokenSource?.Cancel());

            // The filter drops check events entirely while offline mode is switched off in the
            // user settings.
            GetEvent<TreeNodeCheckedEvent>().Subscribe(OnTreeNodeChecked, _ => UseOfflineMode);
            GetEvent<SelfUpdatePostponedEvent>().Subscribe(OnSelfUpdatePostponed, Utilities.Events.ThreadOption.PublisherThread);
        }

        #region Properties

        public CommonMenuVm CommonMenuVm { get; }

        public string DownloadButtonText
        {
            get => GetProperty(() => DownloadButtonText);
            private set => SetProperty(() => DownloadButtonText, value);
        }

        public string DownloadButtonToolTip
        {
            get => GetProperty(() => DownloadButtonToolTip);
            private set => SetProperty(() => DownloadButtonToolTip, value);
        }

        public bool HasError
        {
            get => GetProperty(() => HasError);
            set => SetProperty(() => HasError, value);
        }

        public string HasErrorMessage
        {
            get => GetProperty(() => HasErrorMessage);
            set => SetProperty(() => HasErrorMessage, value);
        }

        public string HasErrorMessageDescription
        {
            get => GetProperty(() => HasErrorMessageDescription);
            set => SetProperty(() => HasErrorMessageDescription, value);
        }

        public int IndexPackages
        {
            get => GetProperty(() => IndexPackages);
            set
            {
                // Progress is recalculated only when the index really changes, so setting the same
                // value again does not touch Progress.
                if (SetProperty(() => IndexPackages, value))
                {
                    CalculateProgress();
                }
            }
        }

        public int TotalPackages
        {
            get => GetProperty(() => TotalPackages);
            set => SetProperty(() => TotalPackages, value);
        }

        public double Progress
        {
            get => GetProperty(() => Progress);
            set => SetProperty(() => Progress, value);
        }

        public bool IsLoading
        {
            get => GetProperty(() => IsLoading);
            private set => SetProperty(() => IsLoading, value);
        }

        public bool IsVerifying
        {
            get => GetProperty(() => IsVerifying);
            private set => SetProperty(() => IsVerifying, value);
        }

        public bool IsVerificationFinished
        {
            get => GetProperty(() => IsVerificationFinished);
            private set => SetProperty(() => IsVerificationFinished, value);
        }

        public bool IsVerificationFailed
        {
            get => GetProperty(() => IsVerificationFailed);
            private set => SetProperty(() => IsVerificationFailed, value);
        }

        public string VerificationFailedLabelText
        {
            get => GetProperty(() => VerificationFailedLabelText);
            private set => SetProperty(() => VerificationFailedLabelText, value);
        }

        public int FailedPackageCount
        {
            get => GetProperty(() => FailedPackageCount);
            private set => SetProperty(() => FailedPackageCount, value);
        }

        /// <summary>
        /// The disk-space check measures free space on the offline root folder chosen on this
        /// screen.
        /// </summary>
        public string DownloadDirectory => OfflineRootFolder;

        public DiskSpaceVm DiskSpaceVm { get; }

        public ObservableCollection<ProductVm> DownloadableProductVms { get; }

        public string OfflineRootFolder
        {
            get => GetProperty(() => OfflineRootFolder);
            set
            {
                // Validation runs in a fixed order. First the persistence manager checks the
                // folder, and a non-empty value that fails is rejected with an error box. A null
                // or empty value passes this step and the next, because
                // IsOfflineRootFolderDifferentFromSource treats empty as different.
                downloadUriIsValid = persistenceManager.ValidateOfflineFolder(value);
                if (!value.IsNullOrEmpty() && !downloadUriIsValid)
                {
                    MISADEXMessageBox.ShowErrorMessageBox(StringResources.DownloadFolderInvalid, ApplicationEnvironment.GetDisplayName());
                    return;
                }

                // Downloading into the folder the active provider reads from is refused. For
                // example, if the provider Url's directory equals the new value, an error box is
                // shown and the old folder stays.
                if (!IsOfflineRootFolderDifferentFromSource(value))
                {
                    MISADEXMessageBox.ShowErrorMessageBox(StringResources.DownloadFolderSameAsSource, ApplicationEnvironment.GetDisplayName());
                    return;
                }

                // The earlier result is replaced by whether the path can be created, so
                // downloadUriIsValid ends up reflecting write access, not the first check.
                downloadUriIsValid = FileHelper.CanCreatePath(value);

                // No error box appears when the value equals the current folder. Re-applying the
                // stored folder therefore keeps the old value silently, while downloadUriIsValid
                // is updated to the new result.
                if (!downloadUriIsValid && OfflineRootFolder != value)
                {
                    MISADEXMessageBox.ShowErrorMessageBox(StringResources.DownloadFolderNoPermission, ApplicationEnvironment.GetDisplayName());
                    return;
                }

                // Settings are saved and the tree rebuilt only when the value actually changed and
                // is valid. The rebuild runs on a worker thread and clears the selected version,
                // because its nodes are about to be replaced.
                if (SetProperty(() => OfflineRootFolder, value) && downloadUriIsValid)
                {
                    try
                    {
                        userSettings.OfflineRootFolder = value;
                        Task.Run(UpdateViewModels);
                        SelectedVersion = null;
                    }
                    catch(Exception)
                    {
                    }
                }

                // Runs on every path, including rejected ones, so the download button reflects the
                // updated downloadUriIsValid.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public ProductVersionVm SelectedVersion
        {
            get => GetProperty(() => SelectedVersion);
            set
            {
                if (SetProperty(() => SelectedVersion, value))
                {
                    // Disk space is recalculated only after verification has finished, because
                    // GetPackagesToDownload also counts packages whose warning mark verification
                    // sets.
                    if (IsVerificationFinished)
                    {
                        DiskSpaceVm.UpdateRequiredDiskSpace();
                        CommandManager.InvalidateRequerySuggested();
                    }
                }
            }
        }

        public ICommand ShowSettingsCommand { get; }

        public ICommand DownloadCommand { get; }

        public ICommand SpecifyDownloadTargetCommand { get; }

        public ICommand InfoCommand { get; }

        public ICommand CreateCommandLineCommand { get; }

        public ICommand SkipVerificationCommand { get; }

        public bool UseOfflineMode => userSettings.OfflineMode;

        /// <summary>
        /// A local provider counts as logged in without authentication, so offline repositories can
        /// be processed without signing in.
        /// </summary>
        private bool IsLoggedIn => authenticationManager.IsAuthenticated || dataModelService.ActiveProvider.IsLocal;

        #endregion

        /// <summary>
        /// Reloads the provider's error state and re-applies the stored folder, which clears the
        /// folder if it now equals the source. It also resets the selection and the disk-space
        /// notification, then rebuilds the tree in the background.
        /// </summary>
        public override void Start()
        {
            base.Start();
            HasError = dataModelService.ProviderHasError;
            HasErrorMessage = dataModelService.ErrorMessage;
            HasErrorMessageDescription = dataModelService.ErrorMessageDescription;
            SetOfflineRootFolder();
            SelectedVersion = null;
            DiskSpaceVm.ResetDiskSpaceNotificationStatus();
            CommandManager.InvalidateRequerySuggested();
            Task.Run(UpdateViewModels);
        }

        /// <summary>
        /// Only categories without visible packages are suppressed; every other node type is always
        /// created.
        /// </summary>
        public bool CreateVm(ITreeNodeDataModel dataModel)
        {
            var categoryDataModel = dataModel as CategoryDataModel;
            return !(categoryDataModel is not null && !categoryDataModel.HasVisiblePackages);
        }

        /// <summary>
        /// A package's check state is seeded only when initNode is true. Refreshes leave the user's
        /// checks alone and only recompute the download and delete marks.
        /// </summary>
        public void SetNodeProperties(TreeNodeVm treeNode, bool initNode)
        {
            // Every node is disabled while the folder is invalid, so nothing can be selected until
            // a usable folder is chosen.
            treeNode.IsEnabled = downloadUriIsValid;

            switch (treeNode)
            {
                case ProductVm productVm:
                    // A product node mirrors the tri-state check of its latest or installed
                    // version; other versions do not influence it.
                    var productVersionVm = productVm.GetLatestOrInstalledVersion();
                    DetermineProductVersionCheckmark(productVersionVm);
                    productVm.IsChecked = productVersionVm?.IsChecked;
                    // In expert mode, the installer's own product is locked because its packages
                    // are always included through GetMisadexPackages.
                    if (userSettings.ExpertMode && productVm.Id.Contains("Microscopy.Installer"))
                    {
                        productVm.IsEnabled = false;
                        foreach (var productVersion in productVm.AllPackages)
                        {
                            productVersion.IsEnabled = false;
                        }
                    }

                    break;
                case ProductVersionVm versionVm:
                    DetermineProductVersionCheckmark(versionVm);
                    break;
                case PackageVm packageVm:
                    packageVm.IsVisible = true;
                    if (initNode)
                    {
                        // On first build, a package is checked exactly when it already exists in a
                        // valid folder. For example, a package found in the folder starts checked,
                        // and one not yet downloaded starts unchecked.
                        packageVm.IsChecked = downloadUriIsValid && IsDownloaded(packageVm);
                    }
                    else
                    {
                        packageVm.DownloadMarkVisible = IsReadyForDownload(packageVm);
                        // The delete mark needs an explicit false: a downloaded package whose
                        // check is null gets no delete mark.
                        packageVm.DeleteMarkVisible = IsDownloaded(packageVm) && packageVm.IsChecked == false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sums file sizes over the full download set, including the installer's own packages and
        /// failed hidden prerequisites. The result is 0 if that enumeration was cancelled.
        /// </summary>
        public long GetRequiredDiskSpace()
        {
            return GetPackagesToDownload().Sum(p => p.PackageMetadata.FileSize);
        }

        /// <summary>
        /// Derives a version's tri-state from its packages, treating null as unchecked. For
        /// example, 1 of 3 checked gives null, 3 of 3 gives true and 0 gives false.
        /// </summary>
        private static void DetermineProductVersionCheckmark(ProductVersionVm productVersion)
        {
            if (productVersion != null)
            {
                var childPackages = productVersion.AllPackages.ToList();
                var numberOfChecked = childPackages.Count(p => p.IsChecked.GetValueOrDefault());
                if (numberOfChecked == 0)
                {
                    productVersion.IsChecked = false;
                }
                else if (numberOfChecked == childPackages.Count)
                {
                    productVersion.IsChecked = true;
                }
                else
                {
                    productVersion.IsChecked = null;
                }
            }
        }

        private void OnTreeNodeChecked(object content)
        {
            // Nodes without a data model are ignored, as is a re-entrant event for the node that
            // started the cascade.
            if (content is TreeNodeVm treeNodeVm && treeNodeVm.DataModel != null && initiallyCheckedNode != treeNodeVm)
            {
                if (initiallyCheckedNode == null)
                {
                    initiallyCheckedNode = treeNodeVm;
                }
                var isChecked = treeNodeVm.IsChecked;

                switch (treeNodeVm)
                {
                    case ProductVm productVm:
                        // Checking a product cascades only into its latest or installed version,
                        // leaving its other versions untouched.
                        OnProductVersionCheck(productVm.GetLatestOrInstalledVersion(), isChecked);
                        break;
                    case ProductVersionVm productVersionVm:
                        OnProductVersionCheck(productVersionVm, isChecked);
                        break;
                    case PackageVm packageVm:
                        packageVm.DownloadMarkVisible = IsReadyForDownload(packageVm);
                        packageVm.DeleteMarkVisible = IsDownloaded(packageVm) && packageVm.IsChecked == false;
                        break;
                }

                // Update tree node properties propagated up to root
                treeNodeVm.GetRootNode().UpdateNodeProperties(this);
                CommandManager.InvalidateRequerySuggested();

                // Clearing the origin only after the root update lets the next user click start a
                // new cascade.
                if (initiallyCheckedNode == treeNodeVm)
                {
                    initiallyCheckedNode = null;
                }

                // Disk space is recalculated only when the tree is stable and the warning marks
                // are final.
                if (!IsLoading && IsVerificationFinished)
                {
                    DiskSpaceVm.UpdateRequiredDiskSpace();
                }
            }
        }

        /// <summary>
        /// An indeterminate (null) state leaves the packages unchanged; only true or false is
        /// pushed down to every package of the version.
        /// </summary>
        private void OnProductVersionCheck(ProductVersionVm productVersion, bool? isChecked)
        {
            if (productVersion != null && isChecked.HasValue)
            {
                foreach (var pv in productVersion.AllPackages)
                {
                    pv.IsChecked = isChecked;
                }
            }
        }

        /// <summary>
        /// A postponed self-update means IsMigrationOfPackageDatabaseRequired no longer returns
        /// early on a pending update, so the tree is rebuilt and the migration check runs again.
        /// </summary>
        private void OnSelfUpdatePostponed()
        {
            Task.Run(UpdateViewModels);
        }

        /// <summary>
        /// A new provider can make the stored folder equal its source, so the folder is
        /// re-validated before the tree is rebuilt.
        /// </summary>
        private void OnDataModelChanged(DataModelEventArgs e)
        {
            HasError = e.DataProvider.HasError;
            HasErrorMessage = e.ErrorMessage;
            HasErrorMessageDescription = e.ErrorMessageDescription;
            DiskSpaceVm.ResetDiskSpaceNotificationStatus();
            SetOfflineRootFolder();
            Task.Run(UpdateViewModels);
        }

        /// <summary>
        /// Assigning through the property runs the full validation and may start a rebuild. When
        /// the stored folder equals the source, both the property and the saved setting are
        /// cleared.
        /// </summary>
        private void SetOfflineRootFolder()
        {
            if (IsOfflineRootFolderDifferentFromSource(userSettings.OfflineRootFolder))
            {
                OfflineRootFolder = userSettings.OfflineRootFolder;
            }
            else
            {
                OfflineRootFolder = null;
                userSettings.OfflineRootFolder = null;
            }
        }

        /// <summary>
        /// Returns true for null or empty input. Otherwise the path is compared by exact string
        /// with the directory of the provider's Url, so different casing or a trailing separator
        /// counts as different.
        /// </summary>
        private bool IsOfflineRootFolderDifferentFromSource(string offlineRootFolder)
        {
            if (!offlineRootFolder.IsNullOrEmpty())
            {
                var connectionFolder = dataModelService.ActiveProvider?.Url?.GetDirectoryName();
                if (connectionFolder == offlineRootFolder)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The dialog opens at the current folder. Cancelling leaves the folder unchanged, and a
        /// chosen path still passes through the setter's validation.
        /// </summary>
        private void QueryDownloadFolder()
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = OfflineRootFolder
            };

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                OfflineRootFolder = dlg.SelectedPath;
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The checks run in order and the last failing one sets the tooltip. Example: a logged-out
        /// user with no folder sees the select-folder tooltip, not the login one. When verification
        /// found failures, it returns true before the loading, verifying and disk-space checks.
        /// </summary>
        private bool CanExecute()
        {
            DownloadButtonText = IsLoggedIn ? StringResources.Apply : StringResources.LoginToExecute;
            DownloadButtonToolTip = IsLoggedIn ? null : StringResources.UserMustBeAuthenticated;
            if (OfflineRootFolder.IsNullOrEmpty())
            {
                DownloadButtonToolTip = StringResources.PleaseSelectATargetFolderForDownload;
                return false;
            }

            if (!downloadUriIsValid)
            {
                DownloadButtonToolTip = StringResources.DownloadFolderInvalid;
                return false;
            }

            if (FailedPackageCount > 0)
            {
                return true;
            }

            // At least one package must carry a download, delete or warning mark; otherwise there
            // is nothing to apply.
            if (!DownloadableProductVms.SelectMany(p => p.AllPackages).Any(p => p.DownloadMarkVisible || p.DeleteMarkVisible || p.WarningMarkVisible))
            {
                DownloadButtonToolTip = StringResources.PleaseSelectAPackageForDownload;
                return false;
            }

            return !IsLoading && !IsVerifying && DiskSpaceVm.HasEnoughDiskSpace;
        }

        /// <summary>
        /// When not logged in, the command starts authentication instead of downloading. Any
        /// exception from preparing the download is logged and shown in a dialog.
        /// </summary>
        private void Execute()
        {
            try
            {
                if (IsLoggedIn)
                {
                    CreateOfflineDatabase();

                    navigationService.NavigateTo(ProgressViewModel.Id);
                }
                else
                {
                    authenticationManager.StartAuthenticationAsync();
                }
            }
            catch (Exception exception)
            {
                logger.Error($"Exception while creating offline database", exception);
                MISADEXMessageBox.ShowDialog(StringResources.OfflineMode, exception.Message, MessageBoxType.Error);
            }
        }

        /// <summary>
        /// Creates the folder and places Setup.exe in it, then hands the download and removal sets
        /// to the progress view. The hand-off passes CurrentDownloadDirectory from the settings,
        /// not OfflineRootFolder.
        /// </summary>
        private void CreateOfflineDatabase()
        {
            Directory.CreateDirectory(OfflineRootFolder);

            ExternalCommands.RetrieveSetupExeToDownloadTarget(OfflineRootFolder.JoinPath("Setup.exe"));

            var packagesToDownload = GetPackagesToDownload();
            var packagesToRemove = GetPackagesToRemove();

            progressViewModel.SetupForDownload(userSettings.CurrentDownloadDirectory, packagesToDownload, packagesToRemove);

            navigationService.NavigateTo(ProgressViewModel.Id);
        }

        /// <summary>
        /// The comparer deduplicates across three sources: the installer's own packages, hidden
        /// failures and the marked tree packages with their missing prerequisites. For example, a
        /// prerequisite shared by two checked packages is added once.
        /// </summary>
        private HashSet<PackageDataModel> GetPackagesToDownload()
        {
            var comparer = new PackageDataModelComparer();
            var result = new HashSet<PackageDataModel>(comparer);
            result.UnionWith(GetMisadexPackages());
            result.UnionWith(failedHiddenPackages);

            try
            {
                // Only products and versions with at least one checked package are walked. If the
                // token is cancelled mid-walk, the catch below returns an empty set.
                foreach (var product in DownloadableProductVms.Where(HasCheckedPackages, changedDownloadableProductsTokenSource?.Token))
                {
                    foreach (var productVersion in product.ProductVersions.Where(HasCheckedPackages, changedDownloadableProductsTokenSource?.Token))
                    {
                        // Packages with a warning mark are downloaded again even though a file
                        // already exists, because their earlier verification failed.
                        foreach (var packageVm in productVersion.AllPackages.Where(p => p.DownloadMarkVisible || p.WarningMarkVisible, changedDownloadableProductsTokenSource?.Token))
                        {
                            result.Add(packageVm.PackageDataModel);
                            // Only prerequisites missing from the folder are added; ones already
                            // downloaded stay out of the set.
                            foreach (var prerequisite in packageVm.PackageDataModel.GetPrerequisiteGraph(p => !IsDownloaded(p)))
                            {
                                result.Add(prerequisite);
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                return new HashSet<PackageDataModel>(comparer);
            }

            return result;
        }

        /// <summary>
        /// Builds the version list for the command line. The installer's own product is wrapped in
        /// a temporary ProductVm and initialised through this qualifier, and its highest version
        /// comes first, followed by every version with checked packages.
        /// </summary>
        private List<ProductVersionVm> GetProductsToDownload()
        {
            var result = new List<ProductVersionVm>();

            var ownProduct = dataModelService.OwnProduct;
            if (ownProduct != null)
            {
                var temp = new ProductVm(ProductVersionFilter.GetAllProductVersionFilter())
                {
                    DataModel = ownProduct
                };
                temp.Init(this);

                result.Add(temp.ProductVersions.MaxBy(p => p.Version));
            }

            foreach (var product in DownloadableProductVms.Where(HasCheckedPackages))
            {
                result.AddRange(product.ProductVersions.Where(HasCheckedPackages));
            }

            return result;
        }

        /// <summary>
        /// Collects every downloaded package whose check is explicitly false, across all versions;
        /// null checks are not removed.
        /// </summary>
        private List<PackageDataModel> GetPackagesToRemove()
        {
            var result = new List<PackageDataModel>();
            foreach (var product in DownloadableProductVms)
            {
                foreach (var productVersion in product.ProductVersions)
                {
                    foreach (var packageVm in productVersion.AllPackages.Where(p => p.IsChecked == false && IsDownloaded(p)))
                    {
                        result.Add(packageVm.PackageDataModel);
                    }
                }
            }

            return result;
        }

        private bool HasCheckedPackages(TreeNodeVm parent)
        {
            // True when any package under the node is checked, treating null as unchecked.
            return parent.AllPackages.Any(p => p.IsChecked.GetValueOrDefault());
        }

        private bool IsReadyForDownload(PackageVm p)
        {
            return p.IsChecked.GetValueOrDefault() && !IsDownloaded(p);
        }

        private bool IsDownloaded(PackageVm p)
        {
            return IsDownloaded(p.PackageDataModel);
        }

        private bool IsDownloaded(PackageDataModel p)
        {
            // A package counts as downloaded exactly when the preparation service reports no
            // download is required for it.
            return !packagePreparationService.DownloadRequired(p);
        }

        private async Task UpdateViewModels()
        {
            // Inside the lock, both earlier passes are cancelled first, so a refresh stops stale
            // work even when it returns early below.
            lock (updateViewModelLock)
            {
                changedDownloadableProductsTokenSource?.Cancel();
                verifyDownloadableProductsTokenSource?.Cancel();
                // Returns when offline mode is off or a build is already loading; the running
                // build then continues with the current tree state.
                if (!UseOfflineMode || IsLoading)
                {
                    return;
                }

                // The bound collection and flags are reset on the UI context, since
                // DownloadableProductVms is an observable collection shown in the view.
                SendToSynchronizationContext(() =>
                {
                    IsLoading = true;
                    SelectedVersion = null;
                    DownloadableProductVms.Clear();
                    DiskSpaceVm.ResetDiskSpaceNotificationStatus();
                    return;
                });
            }

            // When the user accepts a migration, the progress view takes over and the tree is not
            // rebuilt.
            if (IsMigrationOfPackageDatabaseRequired())
            {
                // Migration has been started so stop the initialization here.
                return;
            }

            // Works on a snapshot of the provider's products, so later changes to that list do not
            // affect this pass.
            var filteredProducts = GetFilteredProducts(dataModelService.ProviderProducts.ToList());

            logger.Info($"Starting Download View Model" +
                $" with {filteredProducts.Count} products" +
                $" and {filteredProducts.Sum(p => p.AllPackages.Count())} packages");
            var tasks = new List<Task>();
            var productVms = new List<ProductVm>();
            foreach (var product in filteredProducts)
            {
                var productVm = new ProductVm(ProductVersionFilter.GetAllProductVersionFilter())
                {
                    DataModel = product
                };
                productVms.Add(productVm);
                // Each product initialises in parallel with this instance as qualifier, so
                // CreateVm and SetNodeProperties run on worker threads here.
                tasks.Add(Task.Run(() => productVm.Init(this)));
            }

            await Task.WhenAll(tasks.ToArray());

            // The finished view models are added one at a time on the UI context, after all
            // initialisation tasks have completed.
            foreach (var productVm in productVms)
            {
                SendToSynchronizationContext(() => DownloadableProductVms.Add(productVm));
            }

            // A fresh token source is created for later GetPackagesToDownload calls now that the
            // tree is complete.
            changedDownloadableProductsTokenSource = new CancellationTokenSource();
            SendToSynchronizationContext(() =>
            {
                IsLoading = false;
                CommandManager.InvalidateRequerySuggested();
            });

            // The flags are reset before verifying, so disk-space updates from selection changes
            // pause until VerifyPackages finishes.
            IsVerificationFinished = false;
            IsVerificationFailed = false;
            verifyDownloadableProductsTokenSource = new CancellationTokenSource();
            await Task.Run(() => VerifyPackages(verifyDownloadableProductsTokenSource.Token));
        }

        private async Task VerifyPackages(CancellationToken cancellationToken)
        {
            var startTime = DateTime.Now;

            FailedPackageCount = 0;
            var failedFilesFullPath = new List<string>();

            try
            {
                // A second concurrent verification returns at once, and its finally block still
                // runs.
                if (IsVerifying)
                {
                    return;
                }

                IsVerifying = true;

                // At most 25 package checks are in flight at a time.
                using var semaphore = new SemaphoreSlim(25);

                // The starting total counts only checked, downloaded packages; hidden
                // prerequisites are added per version below.
                TotalPackages = DownloadableProductVms
                    .SelectMany(prod => prod.ProductVersions)
                    .SelectMany(productVersion => productVersion.AllPackages)
                    .Count(p => p.IsChecked.GetValueOrDefault() && IsDownloaded(p));

                IndexPackages = 0;

                failedHiddenPackages.Clear();

                logger.Info($"ShowPrerequisitePackages:'{userSettings.ShowPrerequisitePackages}'");

                var tasks = new List<Task>();

                foreach (var product in DownloadableProductVms)
                {
                    logger.Info($"Start verify product Id:'{product.Id}' IsChecked:{product.IsChecked}");
                    foreach (var productVersion in product.ProductVersions)
                    {
                        logger.Info($"{productVersion.Id} {productVersion.Version} start verify productVersion IsChecked:{productVersion.IsChecked}");
                        // Checks every package of the version that is in the folder and is checked
                        // or visible.
                        var packages = productVersion.AllPackages.Where(p => (p.IsChecked.GetValueOrDefault() || p.IsVisible) && IsDownloaded(p)).ToList();
                        // When prerequisites are hidden from the tree, their mandatory ones are
                        // verified too, using temporary view models.
                        var hiddenPrerequisites = GetHiddenPrerequisitesToValidation(packages);
                        packages.AddRange(hiddenPrerequisites);
                        logger.Info($"{productVersion.Id} {productVersion.Version} Start verify {packages.Count} packages (hidden {hiddenPrerequisites.Count}) IsChecked:{productVersion.IsChecked}");
                        // adapt total number of packages
                        TotalPackages += hiddenPrerequisites.Count;

                        foreach (var packageVm in packages)
                        {
                            // Waits for a free slot before scheduling. A cancellation here throws
                            // straight to the catch, leaving earlier tasks to end on their own.
                            await semaphore.WaitAsync(cancellationToken);
                            cancellationToken.ThrowIfCancellationRequested();
                            tasks.Add(Task.Run(() =>
                            {
                                try
                                {
                                    cancellationToken.ThrowIfCancellationRequested();
                                    logger.Info($"{productVersion.Id} {productVersion.Version}-{packageVm.Name} start to verifying package Uri:'{packageVm.PackageDataModel.DownloadData.EffectiveUri}'...");
                                    // The warning mark records a failed verification;
                                    // GetPackagesToDownload and CanExecute both read it.
                                    packageVm.WarningMarkVisible = !packageVm.PackageDataModel.CalculateDownloadVerificationStatus(true, cancellationToken);
                                    if (packageVm.WarningMarkVisible)
                                    {
                                        logger.Info($"{productVersion.Id} {productVersion.Version}-{packageVm.Name} FAIL verification Uri:'{packageVm.PackageDataModel.DownloadData.EffectiveUri}'");
                                    }
                                    else
                                    {
                                        logger.Info($"{productVersion.Id} {productVersion.Version}-{packageVm.Name} SUCCESS verification Uri:'{packageVm.PackageDataModel.DownloadData.EffectiveUri}'");
                                    }
                                    // A failure is counted only if the file really exists under
                                    // CurrentDownloadDirectory. The same path is recorded once
                                    // even when several packages resolve to it.
                                    if (packageVm.WarningMarkVisible && packagePreparationService.IsDownloaded(packageVm.PackageDataModel, userSettings.CurrentDownloadDirectory))
                                    {
                                        var fullPath = packageVm.PackageDataModel.GetTargetPath(userSettings.CurrentDownloadDirectory);
                                        lock (failedFilesFullPath)
                                        {
                                            if (!failedFilesFullPath.Contains(fullPath))
                                            {
                                                failedFilesFullPath.Add(fullPath);
                                                logger.Info($"{productVersion.Id} {productVersion.Version}-{packageVm.Name} FAIL of file '{fullPath}' Uri:'{packageVm.PackageDataModel.DownloadData.EffectiveUri}'");
                                            }

                                            // With prerequisites hidden, the failed package is
                                            // kept so GetPackagesToDownload downloads it again.
                                            if (!userSettings.ShowPrerequisitePackages)
                                            {
                                                failedHiddenPackages.Add(packageVm.PackageDataModel);
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    // Tasks run concurrently, so the index is incremented under
                                    // the same lock as the failure list.
                                    lock (failedFilesFullPath)
                                    {
                                        IndexPackages++;
                                    }
                                    // The slot is released only while not cancelled; after
                                    // cancellation no further WaitAsync is expected.
                                    if (!cancellationToken.IsCancellationRequested)
                                    {
                                        semaphore.Release();
                                    }
                                }
                            }, cancellationToken));
                        }
                    }
                }

                await Task.WhenAll(tasks.ToArray());

                // FailedPackageCount counts distinct failing file paths, not failing packages.
                FailedPackageCount = failedFilesFullPath.Count;
                logger.Info(
                    $"{FailedPackageCount} invalid component(s).");
                foreach (var file in failedFilesFullPath)
                {
                    logger.Info($"failed: '{file}'");
                }
            }
            catch (OperationCanceledException)
            {
                // A cancellation from the skip command or a new refresh ends verification early;
                // the finally block below still runs.
                logger.Info("Verification cancelled.");
            }
            finally
            {
                // Formats the duration; an empty readable time becomes "instantly".
                var elapsed = (DateTime.Now - startTime).ToReadableTime().Trim();
                elapsed = elapsed.IsNullOrEmpty() ? "instantly" : $"in {elapsed}";
                logger.Info($"Verification finished {elapsed}.");

                DownloadHelper.ClearDirectoryHashCache();

                // Failure flags and the label are set even after cancellation, using whatever
                // failures were counted before it.
                IsVerificationFinished = true;
                IsVerificationFailed = FailedPackageCount > 0;
                VerificationFailedLabelText = string.Format(StringResources.CountOfInvalidComponents, FailedPackageCount);
                logger.Info($"{FailedPackageCount} invalid component(s).");

                // IsVerifying is cleared on the UI context, together with the disk-space
                // recalculation and a command re-query.
                SendToSynchronizationContext(() =>
                {
                    IsVerifying = false;
                    DiskSpaceVm.UpdateRequiredDiskSpace();
                    CommandManager.InvalidateRequerySuggested();
                });
            }
        }

        /// <summary>
        /// Returns nothing when prerequisites are shown in the tree. Otherwise it gathers mandatory
        /// prerequisites, keeping one per Id and major.minor. For example, 2.1.0 and 2.1.5 of one
        /// Id yield only the first found.
        /// </summary>
        private List<PackageVm> GetHiddenPrerequisitesToValidation(List<PackageVm> packages)
        {
            var hiddenPackages = new List<PackageVm>();
            if (!userSettings.ShowPrerequisitePackages)
            {
                foreach (var packageVm in packages)
                {
                    logger.Info($"get hidden prerequisites for {packageVm.Id} {packageVm.Version}...");
                    foreach (var prerequisite in packageVm.PackageDataModel.GetPrerequisiteGraph(p => p.IsMandatory))
                    {
                        if (!hiddenPackages.Any(p => p.Id == prerequisite.Id && p.Version.Major == prerequisite.Version.Major && p.Version.Minor == prerequisite.Version.Minor))
                        {
                            var prerequisitePackageVm = new PackageVm
                            {
                                DataModel = prerequisite,
                                Id = prerequisite.Id,
                                Name = prerequisite.Name,
                                Version = prerequisite.Version,
                            };
                            hiddenPackages.Add(prerequisitePackageVm);
                            logger.Info($"add hidden prerequisite to verification '{prerequisite.Id}'" +
                                $" parent: {packageVm.Id} {packageVm.Version}" +
                                $" {prerequisite.DownloadData.EffectiveUri}...");
                        }
                        else
                        {
                            logger.Info($"ignore hidden prerequisite for verification  '{prerequisite.Id}'" +
                                $" parent: {packageVm.Id} {packageVm.Version}");
                        }
                    }
                }
            }

            return hiddenPackages;
        }

        /// <summary>
        /// Returns true only if a migration was confirmed and started. A pending self-update or a
        /// missing installer package skips the check. The checks run in order: an .upd database
        /// with an old schema, then the mere presence of a .json database, then an outdated
        /// downloaded installer.
        /// </summary>
        private bool IsMigrationOfPackageDatabaseRequired()
        {
            try
            {
                if (selfUpdateService.IsSelfUpdateRequired)
                {
                    return false;
                }

                var installerPackage = dataModelService.OwnProduct?.AllPackages.FirstOrDefault();
                if (installerPackage == null)
                {
                    return false;
                }

                bool migrate = false;
                var downloadUri = OfflineRootFolder.JoinPath("OfflinePackageDatabase.upd");
                if (fileSystem.File.Exists(downloadUri))
                {
                    migrate = IsOldPackageDatabase(downloadUri);
                }
                else
                {
                    downloadUri = OfflineRootFolder.JoinPath("OfflinePackageDatabase.json");
                    if (fileSystem.File.Exists(downloadUri))
                    {
                        migrate = true;
                    }
                }

                if (!migrate)
                {
                    migrate = HasOldInstallerPackage(installerPackage);
                }

                if (migrate)
                {
                    var result = MessageBoxResult.No;
                    // The question runs on the UI context and its answer is written into result.
                    // Any answer other than Yes keeps the current database and lets the rebuild
                    // continue.
                    SendToSynchronizationContext(() =>
                    {
                        result = dialogService.ShowMessageBox(StringResources.MigratePackageDb, MessageBoxType.Info, MessageBoxButton.YesNo);
                    });

                    if (result != MessageBoxResult.Yes)
                    {
                        return false;
                    }

                    logger.Info($"Migrating offline package database and installer package");
                    // Only the installer's own packages are downloaded, and nothing is removed.
                    progressViewModel.SetupForDownload(userSettings.CurrentDownloadDirectory, GetMisadexPackages(), []);
                    navigationService.NavigateTo(ProgressViewModel.Id);
                    // IsLoading is cleared here because UpdateViewModels returns without reaching
                    // its own reset.
                    IsLoading = false;
                    return true;
                }
            }
            catch (Exception exception)
            {
                logger.Error("Migrating offline package database and installer failed", exception);
            }

            return false;
        }

        /// <summary>
        /// A missing schema version or one below 21 counts as old. Read or parse errors are logged
        /// and count as not old.
        /// </summary>
        private bool IsOldPackageDatabase(string offlineDbPath)
        {
            try
            {
                var packageDbSerializer = new PackageDbSerializer();
                var content = fileSystem.File.ReadAllText(offlineDbPath);
                var schemaVersion = packageDbSerializer.ReadSchemaVersion(content);
                if (!schemaVersion.HasValue || schemaVersion < 21)
                {
                    logger.Info($"Found old offline package database file '{offlineDbPath}' (schema version {schemaVersion?.ToString() ?? "NULL"}).");
                    return true;
                }
            }
            catch (Exception exception)
            {
                logger.Error($"Checking offline package database file '{offlineDbPath}' failed", exception);
            }

            return false;
        }

        /// <summary>
        /// Scans each subfolder of CurrentDownloadDirectory for the installer msi and reads the
        /// .downloadMutex file beside it. A missing file or unparsable log counts as outdated, as
        /// does a logged version below the latest one. For example, a logged 1.2 against a latest
        /// 1.3 returns true.
        /// </summary>
        private bool HasOldInstallerPackage(PackageDataModel latestMisadexPackage)
        {
            try
            {
                // guard against invalid download directory
                if (OfflineRootFolder.IsNullOrEmpty() || !fileSystem.Directory.Exists(userSettings.CurrentDownloadDirectory))
                {
                    return false;
                }

                // Without Multiline, ^ anchors at the start of the whole file, so the success line
                // must come first. Singleline lets the lazy group stop at the first ")'!" even
                // across line breaks.
                var regex = new Regex(@"^\[\d{4}-\d{2}-\d{2}\s\d{2}:\d{2}:\d{2}\]\sExecuted\ssuccessfully\s'Deployment\sJob\s\(Microscopy.Installer\s(.*?)\)'!", RegexOptions.Singleline);
                foreach (var directory in fileSystem.Directory.GetDirectories(userSettings.CurrentDownloadDirectory))
                {
                    foreach (var downloadedInstaller in fileSystem.Directory.GetFiles(directory, "ZenlelioMicroscopyInstaller.msi", SearchOption.TopDirectoryOnly))
                    {
                        var file = fileSystem.Path.ChangeExtension(downloadedInstaller, ".downloadMutex");
                        if (!fileSystem.File.Exists(file))
                        {
                            logger.Warn("Can't check MISADEX package version - no .downloadMutex file found!");
                            return true;
                        }

                        var log = fileSystem.File.ReadAllText(file);
                        var match = regex.Match(log);
                        if (match.Success && match.Groups.Count > 1)
                        {
                            // A captured text that is not a valid version throws, and the outer
                            // catch then returns false.
                            var installerPackageVersion = new Version(match.Groups[1].Value);
                            if (installerPackageVersion < latestMisadexPackage.Version)
                            {
                                logger.Info($"Found old MISADEX package with version '{installerPackageVersion}' in '{directory}'.");
                                return true;
                            }
                        }
                        else
                        {
                            // no hint for existing misadex package => download new misadex package!
                            return true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error("Checking existing MISADEX package version failed", exception);
            }

            return false;
        }

        /// <summary>
        /// Keeps a version if it is installed, still in support, or out-of-support products are
        /// enabled; local repositories also need ConsiderVersion. Packages are chosen per Id within
        /// each visible category, and empty categories, versions and products are dropped.
        /// </summary>
        private List<ProductDataModel> GetFilteredProducts(IEnumerable<ProductDataModel> allProducts)
        {
            var result = new List<ProductDataModel>();
            foreach (var product in allProducts)
            {
                var offlineProduct = new ProductDataModel(product);
                foreach (var version in product.Versions)
                {
                    if (version.IsInstalled || !version.IsOutOfSupport || userSettings.ShowOutOfSupportProducts)
                    {
                        var offlineVersion = new ProductVersionDataModel(offlineProduct, version);
                        if (ConsiderVersion(version))
                        {
                            foreach (var category in version.Categories.Where(c => c.HasVisiblePackages))
                            {
                                var offlineCategory = new CategoryDataModel(category);
                                foreach (var packageId in category.Packages.Select(p => p.Id).Distinct())
                                {
                                    var applicablePackages = GetApplicablePackages(category.Packages, packageId);
                                    offlineCategory.AddPackages(applicablePackages);
                                }

                                if (offlineCategory.Packages.Any())
                                {
                                    offlineVersion.AddCategory(offlineCategory);
                                }
                            }
                        }

                        if (offlineVersion.Categories.Any())
                        {
                            offlineProduct.Versions.Add(offlineVersion);
                        }
                    }
                }

                if (offlineProduct.Versions.Any())
                {
                    result.Add(offlineProduct);
                }
            }

            return result;
        }

        private IEnumerable<PackageDataModel> GetApplicablePackages(IEnumerable<PackageDataModel> packages, string packageId)
        {
            var applicablePackages = new HashSet<PackageDataModel>();
            // Installable packages of one Id are sorted by ascending version, so the last entry is
            // the newest.
            var packagesSorted = packages.Where(p => p.Id == packageId && p.CanBeInstalled).OrderBy(p => p.Version).ToList();

            // For example, with 1.0 downloaded, 1.1 deprecated and 1.2 current, the result is
            // {1.2, 1.0}, and expert mode adds 1.1.
            AddLastVersionPackage(packagesSorted, applicablePackages);
            AddDownloadedPackages(packagesSorted, applicablePackages);
            if (userSettings.ExpertMode)
            {
                AddDeprecatedPackages(packagesSorted, applicablePackages);
            }

            if (dataModelService.ActiveProvider.IsLocal)
            {
                // For a local repository, the filter service has the final say on which packages
                // stay.
                applicablePackages = offlineRepositoryPackageFilterService.FilterPackages(applicablePackages, false).ToHashSet();
            }

            return applicablePackages;
        }

        private bool ConsiderVersion(ProductVersionDataModel version)
        {
            if (!dataModelService.ActiveProvider.IsLocal)
            {
                return true;
            }

            return offlineRepositoryPackageFilterService.ConsiderProductVersion(version);
        }

        private void AddLastVersionPackage(IEnumerable<PackageDataModel> packages, HashSet<PackageDataModel> applicablePackages)
        {
            // If every version is deprecated, no package is added here.
            var lastVersionPackage = packages.LastOrDefault(p => !p.IsDeprecated);
            if (lastVersionPackage != null)
            {
                applicablePackages.Add(lastVersionPackage);
            }
        }

        private void AddDownloadedPackages(List<PackageDataModel> packages, HashSet<PackageDataModel> applicablePackages)
        {
            foreach (var downloadedPackage in packages.FindAll(p => DataModelHelper.IsDownloaded(p, null)))
            {
                applicablePackages.Add(downloadedPackage);
            }
        }

        private void AddDeprecatedPackages(IEnumerable<PackageDataModel> packages, HashSet<PackageDataModel> applicablePackages)
        {
            foreach (var deprecatedPackage in packages.Where(p => p.IsDeprecated))
            {
                applicablePackages.Add(deprecatedPackage);
            }
        }

        /// <summary>
        /// Builds the same version, download and removal sets a real download would use, then
        /// passes them to the command-line helper. A tooltip on the sender confirms the copy to the
        /// clipboard.
        /// </summary>
        private void CreateCommandLine(object sender)
        {
            var productVersions = GetProductsToDownload();
            var packages = GetPackagesToDownload();
            var packagesToRemove = GetPackagesToRemove();

            CommandLineHelper.CreateCommandLineForDownload(productVersions, packages.ToList(), packagesToRemove);
            ToolTipHelper.ShowToolTip(sender, StringResources.CommandLineCopiedToClipboard);
        }

        /// <summary>
        /// Get the package representing MISADEX and all its prerequisite packages that are not downloaded yet
        /// </summary>
        /// <returns>The package representing MISADEX and all its prerequisites, or an empty set if the information could not be retrieved.</returns>
        private HashSet<PackageDataModel> GetMisadexPackages()
        {
            var comparer = new PackageDataModelComparer();
            var result = new HashSet<PackageDataModel>(comparer);
            try
            {
                var ownProduct = dataModelService.OwnProduct;
                var rootNode = ownProduct?.AllPackages.FirstOrDefault();

                if (ownProduct != null && rootNode != null)
                {
                    // Merges the prerequisite graphs of all the product's packages into one graph,
                    // each limited to packages not yet downloaded. An exception is logged, and
                    // whatever has been added to result so far is returned.
                    var graph = new PackageGraph();
                    foreach (var p in ownProduct.AllPackages)
                    {
                        var pGraph = p.GetPrerequisiteGraph(p => !IsDownloaded(p));

                        graph.Add(pGraph);
                    }

                    foreach (var package in graph)
                    {
                        result.Add(package);
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error($"An exception occured while getting MISADEX and its prerequisite packages: {exception}");
            }

            return result;
        }

        /// <summary>
        /// Computes a percentage; for example, 5 of 20 gives 25. A total of zero yields 0 instead
        /// of dividing by zero.
        /// </summary>
        private void CalculateProgress()
        {
            try
            {
                if (TotalPackages > 0)
                {
                    Progress = (double)IndexPackages / TotalPackages * 100;
                }
                else
                {
                    Progress = 0;
                }
            }
            catch (Exception exception)
            {
                logger.Error("Failed to calculate the progress", exception);
            }
        }
    }
}
