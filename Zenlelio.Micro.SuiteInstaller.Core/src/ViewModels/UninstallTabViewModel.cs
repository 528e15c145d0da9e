/*
 * Drives the uninstall tab. It lists the installed, uninstallable packages of products that have
 * any installed package, decides which of them will be removed, and hands that list to the
 * progress view. Product view models are rebuilt on a background task at Start, unless provider
 * products are still updating, and again on each data model change; a lock-guarded IsLoading flag
 * keeps rebuilds from overlapping. The tab sets node state through SetNodeProperties and
 * UpdateCheckState. Continue and CreateCommandLine build the same removal graph from checked or
 * required packages, and outside expert mode that graph leaves out packages shared with other
 * installed product versions.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

using System.Threading.Tasks;
using System.Windows.Input;
using Core.Customization;
using Core.DataModels;
using Core.Gui;
using Core.Interface;
using Core.Resources;
using Core.Service;
using Core.Utilities;

public class UninstallTabViewModel : TabViewModel
{
    private readonly ProgressViewModel progressViewModel;
    private readonly object updateViewModelLock = new object();

    public UninstallTabViewModel(INavigationService navigationService, IDataModelService dataModelService, IPackagePreparationService packagePreparationMgr, ProgressViewModel progressViewModel, IAuthenticationManager authenticationManager, IUserSettings userSettings, IInstallParameterPreparationService installParameterPreparationService)
        : base(navigationService, dataModelService, packagePreparationMgr, authenticationManager, userSettings, installParameterPreparationService)
    {
        this.progressViewModel = progressViewModel;
        TermsAndConditionsAccepted = true;
        ShowTermsAndConditions = false;
        ContinueButtonContent = StringResources.Uninstall;
    }

    public MessageBoxType InstallationResultType
    {
        get => GetProperty(() => InstallationResultType);
        set => SetProperty(() => InstallationResultType, value);
    }

    protected override bool IsLoggedIn => true;

    public override void Start()
    {
        // No rebuild starts here while provider products are updating; OnDataModelChanged rebuilds
        // on each data model change.
        if (!DataModelService.IsUpdatingProviderProducts)
        {
            UpdateUninstallTabViewModels(DataModelService.AllProducts);
        }

        base.Start();
    }

    public override void SetNodeProperties(TreeNodeVm treeNode, bool initNode)
    {
        // For packages, the check state is updated first. Shared components and packages that are
        // not installed are hidden, and in expert mode, packages under a product whose Id contains
        // Microscopy.Installer are disabled.
        if (treeNode is PackageVm packageVm)
        {
            UpdateCheckState(packageVm);
            PackageDataModel package = packageVm.PackageDataModel;
            treeNode.IsSharedComponent = package.IsSharedComponent;
            treeNode.IsVisible = !package.IsSharedComponent && package.IsInstalled;
            // With no ProductVm ancestor the lookup yields null, which the != true comparison
            // treats as enabled.
            treeNode.IsEnabled = !ExpertMode || FindParentOfType<ProductVm>(packageVm)?.Id.Contains("Microscopy.Installer") != true;
        }
        else
        {
            // Nodes other than packages are always shown and enabled.
            treeNode.IsVisible = true;
            treeNode.IsEnabled = true;
        }

        treeNode.InstalledMarkVisible = false;
    }

    public override long GetRequiredDiskSpace()
    {
        // Counts only packages in the removal graph that are not yet downloaded; with no selected
        // version the result is 0.
        if (SelectedProductVersion != null)
        {
            PackageGraph uninstallPackages = BuildUninstallationGraph(SelectedProductVersion.AllPackages);
            return GetRequiredDiskSpaceForDownload(uninstallPackages.Where(p => !PackagePreparationMgr.IsDownloaded(p)));
        }

        return 0;
    }

    protected override void UpdateCheckState(PackageVm packageVm)
    {
        // Base packages always show a checkbox. Outside expert mode, any other package whose base
        // package is checked hides its checkbox and shows the required mark, and
        // BuildUninstallationGraph treats that mark like a check.
        if (packageVm.PackageDataModel.IsBasePackage)
        {
            packageVm.CheckBoxVisible = true;
        }
        else
        {
            PackageVm basePackageVm = packageVm.GetBasePackage();

            if (basePackageVm?.IsChecked == true && !ExpertMode)
            {
                packageVm.CheckBoxVisible = false;
                packageVm.RequiredMarkVisible = true;
            }
            else
            {
                packageVm.CheckBoxVisible = true;
                packageVm.RequiredMarkVisible = false;
            }
        }
    }

    protected override string GetContinueButtonText() => StringResources.Uninstall;

    protected override void Continue()
    {
        PackageGraph uninstallPackages = BuildUninstallationGraph(SelectedProductVersion.AllPackages);

        // Nothing happens when the graph is empty. Every package goes into allPackages. Only
        // packages whose uninstall data requires a download, that are not already downloading and
        // whose download data is not yet queued go into packagesToDownload, so two packages with
        // equal download data are fetched once.
        if (uninstallPackages.Any())
        {
            List<PackageDataModel> packagesToDownload = new();
            List<PackageDataModel> allPackages = new();

            foreach (PackageDataModel package in uninstallPackages)
            {
                bool isDownloading = PackagePreparationMgr.IsDownloading(package);
                bool isAlreadyInQueue = packagesToDownload.Any(p => p.DownloadData.IsEqual(package.DownloadData));
                bool requiresDownload = package.PackageMetadata.UninstallData.RequiresDownload;

                if (!isDownloading && !isAlreadyInQueue && requiresDownload)
                    packagesToDownload.Add(package);

                allPackages.Add(package);
            }

            progressViewModel.SetupDownloadAndUninstall(UserSettings.CurrentDownloadDirectory, packagesToDownload, allPackages);
            NavigationService.NavigateTo("ProgressViewModel");
        }
    }

    protected override void CreateCommandLine(object sender)
    {
        // Works only with Ctrl held, and builds the same graph as Continue before passing it to
        // the helper with the uninstall verb.
        if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
        {
            PackageGraph uninstallPackages = BuildUninstallationGraph(SelectedProductVersion.AllPackages);
            CommandLineHelper.CreateCommandLine("uninstall", SelectedProductVersion, uninstallPackages, true);
            ToolTipHelper.ShowToolTip(sender, StringResources.CommandLineCopiedToClipboard);
        }
    }

    /// <summary>
    /// Only versions with at least one installed package are listed.
    /// </summary>
    protected override bool ConsiderVersion(ProductVersionDataModel version) => version.IsAnyPackageInstalled;

    /// <summary>
    /// A package qualifies when it matches the id, is installed and can be uninstalled. Outside
    /// expert mode, its product must also be installed and no other installed product version may
    /// use it; expert mode drops these last two conditions.
    /// </summary>
    protected override IEnumerable<PackageDataModel> GetApplicablePackages(ProductVersionDataModel version, IList<PackageDataModel> packages, string packageId) => packages
                                                                                                                                                                        .Where(p => p.Id == packageId
                                                                                                                                                                                    && p.IsInstalled
                                                                                                                                                                                    && (UserSettings.ExpertMode || p.IsProductInstalled)
                                                                                                                                                                                    && p.CanBeUninstalled
                                                                                                                                                                                    && (UserSettings.ExpertMode
                                                                                                                                                                                        || !IsUsedByOtherInstalledProducts(p, version)))
                                                                                                                                                                        .ToList();

    protected override void OnDataModelChanged(DataModelEventArgs e)
    {
        // Base handling runs first, then the tree is rebuilt from the new product list.
        base.OnDataModelChanged(e);
        UpdateUninstallTabViewModels(e.AllProducts);
    }

    protected override void OnRefreshLicenseState()
    {
        foreach (ProductVm productVm in Products)
        {
            productVm.CheckLicenseState();
        }
    }

    private void UpdateUninstallTabViewModels(IEnumerable<ProductDataModel> allProducts)
    {
        // The lock guards only the test-and-set of IsLoading, so two callers cannot both start a
        // rebuild; a call that arrives during a rebuild is dropped, not queued.
        lock (updateViewModelLock)
        {
            if (IsLoading)
                return;

            IsLoading = true;
        }

        IList<ProductDataModel> uninstallProducts = GetProducts(allProducts);
        IEnumerable<ProductFilter> productFilters = Enumerable.Empty<ProductFilter>();

        // The rebuild runs off the calling thread with no product filters, and the continuation
        // resets IsLoading whether the task succeeds or faults.
        Task.Run(() => this.UpdateViewModels(uninstallProducts, productFilters))
            .ContinueWith(_ => IsLoading = false);
    }

    private PackageGraph BuildUninstallationGraph(IEnumerable<PackageVm> allPackages)
    {
        PackageGraph uninstallPackages = new PackageGraph();

        // A package counts when it is checked or marked required and still installed; a null
        // IsChecked counts as unchecked.
        PackageVm[] checkedPackages = allPackages
                                      .Where(p => (p.IsChecked.GetValueOrDefault() || p.RequiredMarkVisible) && p.IsInstalled)
                                      .ToArray();

        foreach (PackageDataModel package in checkedPackages.Select(p => p.PackageDataModel))
        {
            // Outside expert mode, a package is skipped if another installed product version also
            // contains it; the selected version is excluded from that search.
            if (ExpertMode || !IsUsedByOtherInstalledProducts(package, (ProductVersionDataModel)SelectedProductVersion.DataModel))
            {
                uninstallPackages.Add(package);
            }
        }

        return uninstallPackages;
    }

    /// <summary>
    /// Matches on both Id and Version across every installed version of every product, skipping
    /// mainVersion. For example, a runtime 1.0 that also appears in another installed product
    /// version returns true, while a different version of that runtime does not.
    /// </summary>
    private bool IsUsedByOtherInstalledProducts(PackageDataModel package, ProductVersionDataModel mainVersion)
    {
        foreach (ProductDataModel product in DataModelService.AllProducts)
        {
            ProductVersionDataModel[] productVersions = product.Versions
                                                               .Where(v => !v.Equals(mainVersion) && v.IsInstalled)
                                                               .ToArray();

            foreach (ProductVersionDataModel productVersion in productVersions)
            {
                if (productVersion.AllPackages.Any(p => p.Id == package.Id && p.Version == package.Version))
                {
                    return true;
                }
            }
        }

        return false;
    }
}
