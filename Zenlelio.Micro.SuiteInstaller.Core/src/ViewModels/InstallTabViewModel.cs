/*
 * Keeps an installer's install tab in step with the provider's product data and turns the user's
 * selection into an install request. When data arrives (on Start or a data-model change),
 * UpdateInstallTabViewModels rebuilds the product filters and starts a background view-model
 * rebuild. After that rebuild, package enable and license state are applied, in that order.
 * SetNodeProperties sets each tree node's marks, checkbox and enabled state from install,
 * mandatory, license and expert-mode flags. Continue checks OS compatibility, collects download,
 * install and pre-uninstall lists, and passes them to install parameter preparation. The IsLoading
 * flag, guarded by a lock, ensures only one rebuild runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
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
    /// Install-mode tab: it picks the newest applicable package per id and builds the lists for a
    /// fresh installation.
    /// </summary>
    public class InstallTabViewModel : TabViewModel
    {
        /// <summary>
        /// Number of product filters shown directly; any further filters are exposed through the
        /// Remaining properties.
        /// </summary>
        private const int VisibleProductFilterCount = 2;

        private readonly ICustomizationManager customizationManager;
        private readonly IOfflineRepositoryPackageFilterService offlineRepositoryPackageFilterService;
        private readonly IDialogService dialogService;
        /// <summary>
        /// Guards only the check-and-set of IsLoading, so two concurrent callers cannot both start
        /// a rebuild.
        /// </summary>
        private readonly object updateViewModelLock = new object();

        public InstallTabViewModel(INavigationService navigationService,
                                   IDataModelService dataModelService,
                                   IPackagePreparationService packagePreparationService,
                                   IAuthenticationManager authenticationManager,
                                   IUserSettings userSettings,
                                   ICustomizationManager customizationManager,
                                   IDialogService dialogService,
                                   IInstallParameterPreparationService installParameterPreparationService,
                                   IOfflineRepositoryPackageFilterService offlineRepositoryPackageFilterService) : base(navigationService, dataModelService, packagePreparationService, authenticationManager, userSettings, installParameterPreparationService)
        {
            this.dialogService = dialogService;
            // Terms start unaccepted but shown, so the user must accept them before installing.
            TermsAndConditionsAccepted = false;
            ShowTermsAndConditions = true;
            this.customizationManager = customizationManager;
            this.offlineRepositoryPackageFilterService = offlineRepositoryPackageFilterService;
            // Marks the request built in Continue as an installation rather than another kind of
            // operation.
            IsInstallation = true;

            // Both collections start empty so the derived filter properties can be read before the
            // first rebuild.
            ProductFilters = new();
            DeletedProductFilters = new List<ProductFilter>();
        }

        /// <summary>
        /// A new command is created on every read; it only navigates to the settings view by name.
        /// </summary>
        public ICommand OpenSettingsCommand => new RelayCommand(_ => NavigationService.NavigateTo("SettingsViewModel"));
        public bool HasError { get => GetProperty(() => HasError); set => SetProperty(() => HasError, value); }
        public string HasErrorMessage { get => GetProperty(() => HasErrorMessage); set => SetProperty(() => HasErrorMessage, value); }
        public string HasErrorMessageDescription { get => GetProperty(() => HasErrorMessageDescription); set => SetProperty(() => HasErrorMessageDescription, value); }
        public bool HasProductFilters { get => GetProperty(() => HasProductFilters); set => SetProperty(() => HasProductFilters, value); }
        public System.Collections.ObjectModel.ObservableCollection<ProductFilter> ProductFilters { get => GetProperty(() => ProductFilters); set => SetProperty(() => ProductFilters, value); }
        public IList<ProductFilter> DeletedProductFilters { get => GetProperty(() => DeletedProductFilters); set => SetProperty(() => DeletedProductFilters, value); }
        /// <summary>
        /// With five filters this yields the first two, RemainingProductFilters the other three and
        /// RemainingProductFiltersCount 3; with two or fewer filters the count is 0 and
        /// HasRemainingProductFilters is false.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ProductFilter> FirstTwoProductFilters => new(ProductFilters.Take(VisibleProductFilterCount));
        public System.Collections.ObjectModel.ObservableCollection<ProductFilter> RemainingProductFilters => new(ProductFilters.Skip(VisibleProductFilterCount));
        public int RemainingProductFiltersCount => ProductFilters.Count <= VisibleProductFilterCount ? 0 : ProductFilters.Count - VisibleProductFilterCount;
        public bool HasRemainingProductFilters => ProductFilters.Count > VisibleProductFilterCount;

        public override void Start()
        {
            // Copies the provider's current error state so the tab can show it before any rebuild
            // happens.
            HasError = DataModelService.ProviderHasError;
            HasErrorMessage = DataModelService.ErrorMessage;
            HasErrorMessageDescription = DataModelService.ErrorMessageDescription;

            // While the provider is still updating, the rebuild is skipped; OnDataModelChanged
            // rebuilds from the products carried by its event.
            if (!DataModelService.IsUpdatingProviderProducts)
            {
                UpdateInstallTabViewModels(DataModelService.ProviderProducts);
            }

            base.Start();
        }

        public override void SetNodeProperties(TreeNodeVm treeNode, bool initNode)
        {
            // Only package nodes get marks and checkbox state; all other nodes just become visible
            // below.
            if (treeNode.DataModel is PackageDataModel pdm)
            {
                var required = pdm.IsMandatory || pdm.IsBasePackage;
                var installed = pdm.IsInstalled;

                // Example: a mandatory, not installed, unlicensed package outside expert mode
                // shows the required mark and no checkbox, and stays enabled because it is not
                // installed.
                treeNode.RequiredMarkVisible = required && !installed && !ExpertMode && !pdm.IsLicenseRequired;
                treeNode.InstalledMarkVisible = installed;
                // The checkbox is hidden for installed packages and for required ones, unless
                // expert mode is on or a license is required.
                treeNode.CheckBoxVisible = !installed && (!required || ExpertMode || pdm.IsLicenseRequired);
                // License-bound packages start unchecked; UpdatePackageSelectionByLicenseState
                // re-checks them once their license is activated.
                treeNode.IsChecked = !installed && pdm.IsSelected && !pdm.IsLicenseRequired;
                treeNode.IsSharedComponent = pdm.IsSharedComponent;
                treeNode.IsConfigurable = pdm.IsConfigurable;
                // License-bound packages are disabled. Otherwise, outside expert mode only
                // uninstalled packages are enabled. In expert mode a node is disabled only when
                // its ProductVm ancestor's Id contains "Microscopy.Installer"; a node with no such
                // ancestor stays enabled.
                treeNode.IsEnabled = !pdm.IsLicenseRequired
                    ? (!ExpertMode ? !installed : this.FindParentOfType<ProductVm>(treeNode)?.Id.Contains("Microscopy.Installer") != true)
                    : false;
            }

            treeNode.IsVisible = true;
        }

        /// <summary>
        /// Returns 0 with no selected version; otherwise adds the download size of graph packages
        /// not yet downloaded to the install size of every package in the graph.
        /// </summary>
        public override long GetRequiredDiskSpace()
        {
            if (SelectedProductVersion != null)
            {
                var graph = BuildInstallationGraph(SelectedProductVersion.AllPackages);

                var missingDownloads = GetRequiredDiskSpaceForDownload(graph.Where(p => !PackagePreparationMgr.IsDownloaded(p, null)));
                var missingInstalls = graph.Sum(p => p.InstallSize);

                return missingDownloads + missingInstalls;
            }
            return 0;
        }

        /// <summary>
        /// Records the filter as deleted so every later rebuild also drops it, even one that
        /// reloads filters from the customization manager.
        /// </summary>
        public void RemoveProductFilter(ProductFilter productFilter)
        {
            DeletedProductFilters.Add(productFilter);

            // If a rebuild is already running this call returns early, but the deletion stays
            // recorded and applies on the next rebuild.
            UpdateInstallTabViewModels(DataModelService.ProviderProducts);

            OnPropertyChanged(nameof(ProductFilters));
            // The derived filter properties never raise change events themselves, so each must be
            // announced here.
            OnPropertyChanged(nameof(FirstTwoProductFilters));
            OnPropertyChanged(nameof(RemainingProductFilters));
            OnPropertyChanged(nameof(RemainingProductFiltersCount));
            OnPropertyChanged(nameof(HasRemainingProductFilters));
        }

        protected override string GetContinueButtonText()
        {
            // A non-empty configuration text takes precedence over the login and install texts.
            string configurationText = CheckContinueButtonTextForConfiguration();
            if (configurationText != string.Empty)
            {
                return configurationText;
            }
            if (!IsLoggedIn)
            {
                return StringResources.LoginToInstall;
            }
            return StringResources.Install;
        }

        protected override void Continue()
        {
            // A user who is not logged in is sent to login instead; nothing is prepared.
            if (IsLoggedIn)
            {
                var packagesToDownload = new List<PackageDataModel>();
                var packagesToInstall = new List<PackageDataModel>();
                var packagesToUninstallBeforeInstallation = new List<PackageDataModel>();

                // If the user declines the OS incompatibility warning, no lists are built and
                // nothing is started.
                if (CheckOsVersionCompatibility())
                {
                    PreparePackagesForInstallation(packagesToDownload, packagesToInstall);

                    // Derived from the install list, so it must come after
                    // PreparePackagesForInstallation has filled it.
                    packagesToUninstallBeforeInstallation = GetPackagesToUninstallBeforeInstallation(packagesToInstall);

                    var installParameterPreparationEventArgs = new InstallParameterPreparationEventArgs(SelectedProductVersion?.DataModel,
                                                           packagesToDownload,
                                                           packagesToInstall,
                                                           packagesToUninstallBeforeInstallation,
                                                           IsInstallation
                                                           );
                    InstallParameterPreparationService.StartInstallParameterConfiguration(installParameterPreparationEventArgs);
                }
            }
            else
            {
                Login();
            }
        }

        protected override bool ConsiderVersion(ProductVersionDataModel version)
        {
            // Online providers offer every version; only a local (offline) provider is filtered.
            if (!DataModelService.ActiveProvider.IsLocal)
            {
                return true;
            }
            return offlineRepositoryPackageFilterService.ConsiderProductVersion(version);
        }

        protected override void CreateCommandLine(object sender)
        {
            // Acts only while Ctrl is held; a plain click does nothing here.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // Copy the install command line to the clipboard
                var installationGraph = BuildInstallationGraph(SelectedProductVersion.AllPackages);
                CommandLineHelper.CreateCommandLine("install", SelectedProductVersion, installationGraph, false);
                ToolTipHelper.ShowToolTip(sender, StringResources.CommandLineCopiedToClipboard);
            }
        }

        protected override IEnumerable<PackageDataModel> GetApplicablePackages(
            ProductVersionDataModel askingVersion,
            IList<PackageDataModel> packages,
            string packageId)
        {
            var versionPackages = new HashSet<PackageDataModel>();

            var localProviderDownloadDirectory = this.offlineRepositoryPackageFilterService.GetLocalProviderDownloadDirectory();

            // Candidates share the package id, can be installed, and are sorted by ascending
            // version, so LastOrDefault picks the highest matching version.
            var pdmList = packages.Where(p => p.Id == packageId && p.CanBeInstalled)
                                  .OrderBy(p => p.Version).ToList();

            // Picks the highest installed version first. Otherwise an online provider, or a local
            // one without a download directory, picks the highest uninstalled, non-deprecated
            // version; a local provider picks the highest version downloaded there. Example: with
            // versions 1, 2 and 3 and version 2 installed, version 2 is chosen.
            var packageToInstall = pdmList.LastOrDefault(p => p.IsInstalled)
                ?? (!DataModelService.ActiveProvider.IsLocal || string.IsNullOrEmpty(localProviderDownloadDirectory)
                    ? pdmList.LastOrDefault(p => !p.IsInstalled && !p.IsDeprecated)
                    : pdmList.LastOrDefault(p => p.IsDownloaded(localProviderDownloadDirectory)));

            // No candidate at all leaves the set empty, so the package contributes nothing.
            if (packageToInstall != null)
            {
                // Filter dublicates
                versionPackages.Add(packageToInstall);
            }

            // The chosen package may also be uninstalled and be added again here; the HashSet
            // keeps it only once.
            if (ExpertMode)
            {
                // Add all other packages too
                foreach (var p in pdmList.Where(p => !p.IsInstalled))
                {
                    versionPackages.Add(p);
                }
            }

            // A local provider passes the result through the offline filter, which may drop any of
            // the chosen packages.
            if (DataModelService.ActiveProvider.IsLocal)
            {
                versionPackages = this.offlineRepositoryPackageFilterService.FilterPackages(versionPackages, true).ToHashSet();
            }

            return versionPackages;
        }

        protected override void OnRefreshLicenseState()
        {
            // Product license state is refreshed before the package pass, which reads package
            // license state.
            foreach (var pvm in Products)
            {
                pvm.CheckLicenseState();
            }

            UpdatePackageSelectionByLicenseState();
        }

        protected override void OnDataModelChanged(DataModelEventArgs e)
        {
            // Base handling runs first, then the error state and filters are refreshed from the
            // event's provider data.
            base.OnDataModelChanged(e);
            HasError = e.DataProvider.HasError;
            HasErrorMessage = e.ErrorMessage;
            HasErrorMessageDescription = e.ErrorMessageDescription;
            UpdateInstallTabViewModels(e.ProviderProducts);
        }

        /// <summary>
        /// Adjusts only license-bound packages whose license is activated and that are not
        /// installed; all other packages keep the state set earlier.
        /// </summary>
        private void UpdatePackageSelectionByLicenseState()
        {
            foreach (var pvm in Products)
            {
                foreach (var apvm in pvm.AllPackages)
                {
                    apvm.CheckLicenseState();
                    PackageDataModel packageDataModel = (PackageDataModel)apvm.DataModel;

                    if (packageDataModel.IsLicenseRequired)
                    {
                        // if it's a package with license, set the properties according to license state
                        if (apvm.LicenseState == LicenseState.Activated)
                        {
                            if (packageDataModel.IsInstalled)
                            {
                                continue;
                            }

                            var required = packageDataModel.IsMandatory || packageDataModel.IsBasePackage;

                            // Once activated, a license-bound package behaves like an ordinary
                            // one: required packages are locked with the required mark unless
                            // expert mode is on.
                            apvm.CheckBoxVisible = !required || ExpertMode;
                            apvm.RequiredMarkVisible = required && !ExpertMode;
                            // Restores the data model's own selection, which SetNodeProperties
                            // cleared for license-bound packages.
                            apvm.IsChecked = packageDataModel.IsSelected;
                            apvm.IsEnabled = !required || ExpertMode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds filters synchronously, then view models in the background. A call made while
        /// IsLoading is set returns at once, and its product list is dropped rather than queued.
        /// </summary>
        private void UpdateInstallTabViewModels(IEnumerable<ProductDataModel> products)
        {
            lock (updateViewModelLock)
            {
                if (IsLoading)
                {
                    return;
                }
                IsLoading = true;
            }

            var installProducts = GetProducts(products);

            // Filters are reloaded from the customization manager on every rebuild, so user
            // deletions must be reapplied below.
            this.ProductFilters = new(this.customizationManager.GetProductFilters());

            // Removals are collected first, because removing items from ProductFilters while
            // enumerating it would break the enumeration.
            var productFiltersToRemove = new System.Collections.ObjectModel.ObservableCollection<ProductFilter>();

            // Deleted filters are matched by exact Id, while product matching below ignores case.
            foreach (ProductFilter productFilter in this.DeletedProductFilters)
            {
                ProductFilter productFilterToRemove = ProductFilters.FirstOrDefault(pf => pf.Id == productFilter.Id);
                if (productFilterToRemove != null)
                {
                    this.ProductFilters.Remove(productFilterToRemove);
                }
            }

            // Check if productFilters.Id exist in the Providerproducts, if not remove the productfilter
            foreach (ProductFilter productFilter in this.ProductFilters)
            {
                // Drops filters whose Id, compared without case, matches no product offered for
                // install.
                if (installProducts.FirstOrDefault(product => productFilter.Id.Equals(product.Id, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    productFiltersToRemove.Add(productFilter);
                }
            }

            foreach (ProductFilter productFilterToRemove in productFiltersToRemove)
            {
                ProductFilter productFilter = this.ProductFilters.FirstOrDefault(pf => pf.Id == productFilterToRemove.Id);
                if (productFilter != null)
                {
                    this.ProductFilters.Remove(productFilter);
                }
            }

            // Add product name to the product filter
            this.HasProductFilters = this.ProductFilters.Any() == true;
            if (this.HasProductFilters)
            {
                foreach (ProductFilter productFilter in this.ProductFilters)
                {
                    // Copies the matching product's display name onto each remaining filter.
                    ProductDataModel product = installProducts.FirstOrDefault(product => productFilter.Id.Equals(product.Id, StringComparison.OrdinalIgnoreCase));
                    if (product != null)
                    {
                        productFilter.Name = product.Name;
                    }
                }
            }

            // ContinueWith without options runs whether UpdateViewModels completes or faults, so
            // IsLoading is always cleared. Enable state is applied before license state so
            // activated licensed packages override it.
            Task.Run(() => UpdateViewModels(installProducts, this.ProductFilters)).ContinueWith(_ =>
            {
                UpdateEnableState();
                UpdatePackageSelectionByLicenseState();
                IsLoading = false;
                // Makes WPF re-query CanExecute, since command availability depends on state
                // changed off the UI thread.
                CommandManager.InvalidateRequerySuggested();
            });
        }

        private bool CheckOsVersionCompatibility()
        {
            // Compatible versions pass without a prompt.
            if (!SelectedProductVersion.IsCompatibleWithCurrentWinOSVersion)
            {
                // Starts as No, so any result other than an explicit Yes from the dialog counts as
                // declining.
                var result = MessageBoxResult.No;
                var productFullName = (SelectedProductVersion.Parent as ProductVm).Name + " " + SelectedProductVersion.ProductName;
                var header = StringResources.ProductVersionNotCompatible;
                var message = string.Format(StringResources.ProductVersionNotCompatibleMessage, SelectedProductVersion.ResolveWinOSName());
                var okButtonChannelText = StringResources.Install;
                var cancelButtonChannelText = StringResources.Cancel;
                string okButtonHomeNetworkText = null;
                var questionText = string.Format(StringResources.ProductVersionNotCompatibleQuestion, productFullName);

                // The dialog is marshalled through the synchronization context; result is read
                // after this call returns.
                SendToSynchronizationContext(() => result = dialogService.ShowMessageBox(
                        header,
                        message,
                        MessageBoxType.Warning,
                        MessageBoxButton.YesNo,
                        okButtonChannelText,
                        cancelButtonChannelText,
                        okButtonHomeNetworkText,
                        questionText));

                if (result != MessageBoxResult.Yes)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Both lists are filled in place. A package goes into the download list only when it is
        /// not already downloading and no queued package has equal download data; it always goes
        /// into the install list.
        /// </summary>
        private void PreparePackagesForInstallation(
            IList<PackageDataModel> packagesToDownload,
            IList<PackageDataModel> packagesToInstall)
        {
            foreach (var package in BuildInstallationGraph(SelectedProductVersion.AllPackages))
            {
                var componentBeingDownloaded = PackagePreparationMgr.IsDownloading(package);
                var containedInPackagesToDownload = packagesToDownload.Any(p => p.DownloadData.IsEqual(package.DownloadData));

                if (!componentBeingDownloaded && !containedInPackagesToDownload)
                {
                    packagesToDownload.Add(package);
                }
                packagesToInstall.Add(package);

                // make sure to add not installed and not to install prerequisites but force re-installation
                var installedPrereqs = package.GetPrerequisiteGraph(p => p.IsInstalled);
                var allPrereqs = package.GetPrerequisiteGraph(_ => true);
                // Equal counts mean every prerequisite is installed. Example: three prerequisites
                // with two installed gives 2 ≠ 3, so the one missing prerequisite is queued.
                if (installedPrereqs.Count() != allPrereqs.Count())
                {
                    foreach (var pdm in allPrereqs)
                    {
                        if (!pdm.IsInstalled)
                        {
                            var containedInPackagesToDownloadLocal = packagesToDownload.Any(p => p.DownloadData.IsEqual(pdm.DownloadData));

                            if (!componentBeingDownloaded && !containedInPackagesToDownloadLocal && !packagesToDownload.Contains(pdm))
                            {
                                packagesToDownload.Add(pdm);
                            }
                            // Avoids installing a prerequisite twice when it is shared by several
                            // packages.
                            if (!packagesToInstall.Contains(pdm))
                            {
                                packagesToInstall.Add(pdm);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs before UpdatePackageSelectionByLicenseState and overrides the IsEnabled that
        /// SetNodeProperties set, including enabling installed packages. Iterates over a copy of
        /// Products.
        /// </summary>
        private void UpdateEnableState()
        {
            foreach (var pvm in Products.ToList())
            {
                foreach (var apvm in pvm.AllPackages)
                {
                    PackageDataModel packageDataModel = apvm.PackageDataModel;

                    // An unactivated license disables the package in every mode.
                    if (apvm.IsLicenseRequired && apvm.LicenseState == LicenseState.Unactivated)
                    {
                        apvm.IsEnabled = false;
                    }
                    else
                    {
                        // Base and mandatory packages are locked outside expert mode; everything
                        // else is enabled.
                        if (packageDataModel.IsBasePackage || packageDataModel.IsMandatory)
                        {
                            if (!ExpertMode)
                            {
                                apvm.IsEnabled = false;
                                continue;
                            }
                        }

                        apvm.IsEnabled = true;
                    }
                }
            }
        }
    }
}
