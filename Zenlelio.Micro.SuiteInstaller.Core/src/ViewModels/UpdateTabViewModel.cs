/*
 * Builds and drives the update tab, which lists only installed product versions and, for each
 * package id, the newest package version that would update what is installed. Start and
 * OnDataModelChanged copy the provider's error state and call UpdateUpdateTabViewModels, which
 * rebuilds the product view models on a worker task and then sets UpdateCount. SetNodeProperties
 * and OnRefreshLicenseState decide which package nodes start checked and enabled. Continue turns
 * the checked packages into download, install and pre-uninstall lists for the install-parameter
 * service, or starts a login if the user is not logged in.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Customization;
    using DataModels;
    using Gui;
    using Interface;
    using Resources;
    using Service;
    using Utilities;

    public class UpdateTabViewModel : TabViewModel
    {
        #region Fields

        private readonly ProgressViewModel progressViewModel;
        private readonly IOfflineRepositoryPackageFilterService offlineRepositoryPackageFilterService;
        /// <summary>
        /// Guards the check-and-set of IsLoading in UpdateUpdateTabViewModels, so two callers
        /// cannot both pass the check and start a rebuild.
        /// </summary>
        private readonly object updateViewModelLock = new object();

        #endregion

        #region Constructors
        
        public UpdateTabViewModel(
            INavigationService navigationService,
            IDataModelService dataModelService,
            IPackagePreparationService packagePreparationMgr,
            ProgressViewModel progressViewModel,
            IAuthenticationManager authenticationManager,
            IUserSettings userSettings,
            IInstallParameterPreparationService installParameterPreparationService,
            IOfflineRepositoryPackageFilterService offlineRepositoryPackageFilterService)
            : base(navigationService, dataModelService, packagePreparationMgr, authenticationManager, userSettings, installParameterPreparationService)
        {
            this.offlineRepositoryPackageFilterService = offlineRepositoryPackageFilterService;
            this.progressViewModel = progressViewModel;

            this.TermsAndConditionsAccepted = false;
            this.ShowTermsAndConditions = true;
        }

        #endregion

        #region Commands
        
        /// <summary>
        /// Each read returns a new RelayCommand, which ignores its parameter and runs Continue.
        /// </summary>
        public ICommand ChooseLocalFolderCommand
        {
            get
            {
                return new RelayCommand(_ =>
                {
                    this.Continue();
                });
            }
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Set from DataModelService in Start and from the event arguments in OnDataModelChanged.
        /// </summary>
        public bool HasError
        {
            get { return this.GetProperty(() => this.HasError); }
            set { this.SetProperty(() => this.HasError, value); }
        }
        public string HasErrorMessage
        {
            get { return this.GetProperty(() => this.HasErrorMessage); }
            set { this.SetProperty(() => this.HasErrorMessage, value); }
        }

        public string HasErrorMessageDescription
        {
            get { return this.GetProperty(() => this.HasErrorMessageDescription); }
            set { this.SetProperty(() => this.HasErrorMessageDescription, value); }
        }

        /// <summary>
        /// Total package view models across all products, set after each rebuild; products with 3
        /// and 2 packages give 5.
        /// </summary>
        public int UpdateCount
        {
            get { return this.GetProperty(() => this.UpdateCount); }
            set { this.SetProperty(() => this.UpdateCount, value); }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Error state is copied before the rebuild check, so it shows even when the rebuild is
        /// skipped because provider products are still being updated.
        /// </summary>
        public override void Start()
        {
            this.HasError = this.DataModelService.ProviderHasError;
            this.HasErrorMessage = this.DataModelService.ErrorMessage;
            this.HasErrorMessageDescription = this.DataModelService.ErrorMessageDescription;

            if (!this.DataModelService.IsUpdatingProviderProducts)
            {
                this.UpdateUpdateTabViewModels(this.DataModelService.ProviderProducts);
            }

            base.Start();
        }
        
        /// <summary>
        /// Only nodes whose DataModel is a PackageDataModel are changed; all other nodes keep their
        /// state.
        /// </summary>
        public override void SetNodeProperties(TreeNodeVm treeNode, bool initNode)
        {
            var packageViewModel = treeNode.DataModel as PackageDataModel;

            if (packageViewModel == null)
            {
                return;
            }

            treeNode.RequiredMarkVisible = false;
            treeNode.InstalledMarkVisible = false;
            treeNode.CheckBoxVisible = true;
            treeNode.IsVisible = true;
            // Packages start checked unless deprecated or license-required; OnRefreshLicenseState
            // later checks license-required ones once their license is activated.
            treeNode.IsChecked = !packageViewModel.IsDeprecated && !packageViewModel.IsLicenseRequired;
            // In expert mode, packages under a product whose Id contains "Microscopy.Installer"
            // are disabled. With no ProductVm parent the null-conditional yields null, which is
            // not true, so the node stays enabled.
            treeNode.IsEnabled = !packageViewModel.IsLicenseRequired && (!this.ExpertMode || this.FindParentOfType<ProductVm>(treeNode)?.Id.Contains("Microscopy.Installer") != true);
        }

        /// <summary>
        /// Adds the download size of checked packages not yet downloaded to the install size of
        /// every checked package. With install sizes 100 and 50, one already downloaded, the result
        /// is the other's download size plus 150. It returns 0 with no selected version.
        /// </summary>
        public override long GetRequiredDiskSpace()
        {
            if (this.SelectedProductVersion != null)
            {
                var packagesToDownload = this.SelectedProductVersion.AllPackages.Where(p => p.IsChecked.GetValueOrDefault() && !this.PackagePreparationMgr.IsDownloaded(p.PackageDataModel)).Select(p => p.PackageDataModel);
                var requiredDiskSpaceForDownload = this.GetRequiredDiskSpaceForDownload(packagesToDownload);

                var requiredDiskSpaceForCheckedPackages = this.SelectedProductVersion.AllPackages.Where(p => p.IsChecked.GetValueOrDefault()).Sum(p => p.PackageDataModel.InstallSize);

                return requiredDiskSpaceForDownload + requiredDiskSpaceForCheckedPackages;
            }

            return 0;
        }

        /// <summary>
        /// Re-evaluates licenses, then re-checks and re-enables each license-required, uninstalled
        /// package whose license is now Activated. This reverses the unchecked, disabled state that
        /// SetNodeProperties gives such packages. Packages without an activated license keep their
        /// current state.
        /// </summary>
        protected override void OnRefreshLicenseState()
        {
            foreach (var productVm in this.Products)
            {
                productVm.CheckLicenseState();

                foreach (var packageVm in productVm.AllPackages)
                {
                    packageVm.CheckLicenseState();

                    var package = (PackageDataModel)packageVm.DataModel;

                    if (package.IsLicenseRequired && packageVm.LicenseState == LicenseState.Activated && !package.IsInstalled)
                    {
                        packageVm.IsChecked = true;
                        packageVm.IsEnabled = true;
                    }
                }
            }
        }

        protected override string GetContinueButtonText()
        {
            // A non-empty configuration-specific text takes priority over the login or update
            // text.
            var newContinueButtonText = this.CheckContinueButtonTextForConfiguration();
            if (newContinueButtonText != string.Empty)
            {
                return newContinueButtonText;
            }

            return !this.IsLoggedIn ? StringResources.LoginToUpdate : StringResources.Update;
        }

        protected override void CreateCommandLine(object sender)
        {
            // The command line is only built when Control is held during the click; otherwise
            // nothing happens.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None)
            {
                var packages = this.BuildInstallationGraph(this.SelectedProductVersion.AllPackages);

                CommandLineHelper.CreateCommandLine("install", this.SelectedProductVersion, packages);

                ToolTipHelper.ShowToolTip(sender, StringResources.CommandLineCopiedToClipboard);
            }
        }

        protected override void Continue()
        {
            if (this.IsLoggedIn)
            {
                var packagesToDownload = new List<PackageDataModel>();
                var packagesToInstall = new List<PackageDataModel>();
                var packagesToUninstallBeforeInstallation = new List<PackageDataModel>();

                // Must run first, because the pre-uninstall list is computed from the install list
                // it fills.
                this.PreparePackagesForUpdate(packagesToDownload, packagesToInstall);
                packagesToUninstallBeforeInstallation = this.GetPackagesToUninstallBeforeInstallation(packagesToInstall);

                // SelectedProductVersion may be null here, in which case a null data model is
                // passed on.
                var eventArgs = new InstallParameterPreparationEventArgs(this.SelectedProductVersion?.DataModel, packagesToDownload, packagesToInstall, packagesToUninstallBeforeInstallation, this.IsInstallation);
                this.InstallParameterPreparationService.StartInstallParameterConfiguration(eventArgs);
            }
            else
            {
                this.Login();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only installed versions are considered on this tab.
        /// </summary>
        protected override bool ConsiderVersion(ProductVersionDataModel version)
        {
            return version.IsInstalled;
        }

        protected override IEnumerable<PackageDataModel> GetApplicablePackages(ProductVersionDataModel version, IList<PackageDataModel> packages, string packageId)
        {
            var applicablePackages = new HashSet<PackageDataModel>();

            // get the version with the highest version number which is applicable for update
            var package = packages.Where(p => p.Id == packageId && !p.IsInstalled && p.CanBeInstalled).ToArray().Where(p => p.IsMandatory && !this.IsHigherVersionInstalled(packages, p) || this.IsLowerVersionInstalled(packages, p)).MaxBy(p => p.Version);

            // Only a non-null result is added, so the set holds at most one package before
            // filtering.
            if (package != null)
            {
                applicablePackages.Add(package);
            }

            // when working with an offline repository, only 'compatible' packages are to be considered
            if (this.DataModelService.ActiveProvider.IsLocal)
            {
                // The offline filter may remove that package and leave the set empty.
                applicablePackages = this.offlineRepositoryPackageFilterService
                                         .FilterPackages(applicablePackages, false)
                                         .ToHashSet();
            }

            return applicablePackages;
        }

        protected override void OnDataModelChanged(DataModelEventArgs e)
        {
            // The base handler runs first. Then the error state and products from the event
            // replace the current ones.
            base.OnDataModelChanged(e);

            this.HasError = e.DataProvider.HasError;
            this.HasErrorMessage = e.ErrorMessage;
            this.HasErrorMessageDescription = e.ErrorMessageDescription;

            this.UpdateUpdateTabViewModels(e.ProviderProducts);
        }

        private void UpdateUpdateTabViewModels(IEnumerable<ProductDataModel> products)
        {
            // If a rebuild is already running, this call returns at once and its products are not
            // applied later.
            lock (this.updateViewModelLock)
            {
                if (this.IsLoading)
                {
                    return;
                }

                this.IsLoading = true;
            }

            // Products are collected on the calling thread. Only UpdateViewModels runs on the
            // thread pool, with an empty filter set.
            var updateProducts = this.GetProducts(products);
            var productFilters = Enumerable.Empty<ProductFilter>();

            // ContinueWith without options runs whether UpdateViewModels finished or threw, so
            // IsLoading is reset in both cases.
            Task.Run(() => this.UpdateViewModels(updateProducts, productFilters)).ContinueWith(_ =>
            {
                this.UpdateCount = this.Products.Sum(p => p.AllPackages.Count());
                this.IsLoading = false;
            });
        }

        private void PreparePackagesForUpdate(IList<PackageDataModel> packagesToDownload, IList<PackageDataModel> packagesToInstall)
        {
            foreach (var package in this.SelectedProductVersion.AllPackages)
            {
                if (package.IsChecked.GetValueOrDefault())
                {
                    var isDownloading = this.PackagePreparationMgr.IsDownloading(package.PackageDataModel);
                    // Duplicates are detected by DownloadData equality, so two models sharing the
                    // same download are fetched once.
                    var isAlreadyInDownloadList = packagesToDownload.Any(p => p.DownloadData.IsEqual(package.PackageDataModel.DownloadData));

                    if (!isDownloading && !isAlreadyInDownloadList)
                    {
                        packagesToDownload.Add(package.PackageDataModel);
                    }

                    // Every checked package is installed, whether or not it needed to be queued
                    // for download.
                    packagesToInstall.Add(package.PackageDataModel);

                    // The graph is built twice, once with the predicate p.IsInstalled and once
                    // with a predicate that always returns true. Prerequisites are only added when
                    // the two counts differ.
                    var graphPruned = package.PackageDataModel.GetPrerequisiteGraph(p => p.IsInstalled);
                    var graphUnpruned = package.PackageDataModel.GetPrerequisiteGraph(_ => true);

                    if (graphPruned.Count() != graphUnpruned.Count())
                    {
                        foreach (var pdm in graphUnpruned)
                        {
                            // Only prerequisites that are not installed are added. Both lists are
                            // checked first, so each prerequisite appears once even when several
                            // checked packages share it.
                            if (!pdm.IsInstalled)
                            {
                                var alreadyInDownloadList = packagesToDownload.Any(p => p.DownloadData.IsEqual(pdm.DownloadData));

                                // Uses isDownloading of the outer checked package, not of pdm.
                                if (!isDownloading && !alreadyInDownloadList && !packagesToDownload.Contains(pdm))
                                {
                                    packagesToDownload.Add(pdm);
                                }

                                if (!packagesToInstall.Contains(pdm))
                                {
                                    packagesToInstall.Add(pdm);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires the same Id, an installed state and a strictly lower Version. An equal
        /// installed version does not count.
        /// </summary>
        private bool IsLowerVersionInstalled(IEnumerable<PackageDataModel> packages, PackageDataModel package)
        {
            return packages.Any(p => p.Id == package.Id && p.Version < package.Version && p.IsInstalled);
        }

        /// <summary>
        /// Requires the same Id, an installed state and a strictly higher Version.
        /// </summary>
        private bool IsHigherVersionInstalled(IEnumerable<PackageDataModel> allPackages, PackageDataModel package)
        {
            return allPackages.Any(p => p.Id == package.Id && p.Version > package.Version && p.IsInstalled);
        }
        #endregion
    }
}
