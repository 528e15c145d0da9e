/*
 * Abstract base view model for an installer tab that lists products, tracks the selected product
 * version, and enables the Continue and command-line commands only when terms are accepted,
 * packages are chosen and disk space suffices. UpdateViewModels rebuilds Products in parallel, and
 * GetProducts filters data models down to what the tab may show, using the abstract
 * ConsiderVersion and GetApplicablePackages hooks. The constructor subscribes to data-model,
 * tree-node-check and license events. Each tree-node check re-runs UpdateCheckState on every
 * package of the selected version and then recomputes disk space. CanContinue runs whenever WPF
 * requeries commands and also refreshes the Continue button's text and tooltip, so setters that
 * affect it call CommandManager.InvalidateRequerySuggested.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Service;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public abstract class TabViewModel : ViewModelBase, ITreeNodeQualifier, IDiskSpaceController
    {
        #region Fields

        /// <summary>
        /// Decides IsLoggedIn, starts login in Login, and its AuthenticationChanged event makes the
        /// commands re-evaluate.
        /// </summary>
        private readonly IAuthenticationManager authenticationManager;

        #endregion

        #region Properties

        public ICommand OpenTermsAndConditionsCommand { get; }
        public ICommand ContinueCommand { get; }
        public ICommand CreateCommandLineCommand { get; }

        public bool ShowTermsAndConditions
        {
            get => GetProperty(() => ShowTermsAndConditions);
            set => SetProperty(() => ShowTermsAndConditions, value);
        }

        public bool TermsAndConditionsAccepted
        {
            get => GetProperty(() => TermsAndConditionsAccepted);
            set
            {
                // The requery runs only when SetProperty reports a change, and it re-runs
                // CanContinue so the button state and tooltip follow the checkbox.
                if (SetProperty(() => TermsAndConditionsAccepted, value))
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public string ContinueButtonContent
        {
            get => GetProperty(() => ContinueButtonContent);
            protected set => SetProperty(() => ContinueButtonContent, value);
        }

        public ProductVersionVm SelectedProductVersion
        {
            get => GetProperty(() => SelectedProductVersion);
            set
            {
                // A new version changes which packages count, so the required disk space, which
                // feeds HasEnoughDiskSpace in CanContinue, is recomputed before the commands are
                // requeried.
                if (SetProperty(() => SelectedProductVersion, value))
                {
                    DiskSpaceVm.UpdateRequiredDiskSpace();
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public string ContinueButtonToolTip
        {
            get => GetProperty(() => ContinueButtonToolTip);
            private set => SetProperty(() => ContinueButtonToolTip, value);
        }

        public bool IsLoading
        {
            get => GetProperty(() => IsLoading);
            protected set
            {
                SetProperty(() => IsLoading, value);
                // IsLoaded is derived from IsLoading and has no setter of its own, so its change
                // is raised here on every set.
                OnPropertyChanged(nameof(IsLoaded));
            }
        }

        public bool IsLoaded
        {
            get => !IsLoading;
        }

        public bool IsInstallation
        {
            get => GetProperty(() => IsInstallation);
            protected set => SetProperty(() => IsInstallation, value);
        }

        public string DownloadDirectory => UserSettings.CurrentDownloadDirectory;

        public DiskSpaceVm DiskSpaceVm { get; }

        public ObservableCollection<ProductVm> Products { get; }

        #endregion

        #region Protected Properties

        protected IDataModelService DataModelService { get; }

        protected INavigationService NavigationService { get; }

        protected IPackagePreparationService PackagePreparationMgr { get; }

        protected IInstallParameterPreparationService InstallParameterPreparationService { get; }

        protected IUserSettings UserSettings { get; }

        /// <summary>
        /// A local provider counts as logged in even without authentication; subclasses may
        /// override this.
        /// </summary>
        protected virtual bool IsLoggedIn => authenticationManager.IsAuthenticated || DataModelService.ActiveProvider.IsLocal;

        protected bool ExpertMode => UserSettings.ExpertMode;

        #endregion

        #region Constructors

        protected TabViewModel(INavigationService navigationService, IDataModelService dataModelService, IPackagePreparationService packagePreparationMgr, IAuthenticationManager authenticationManager, IUserSettings userSettings, IInstallParameterPreparationService installParameterPreparationService)
        {
            this.UserSettings = userSettings;
            this.NavigationService = navigationService;
            this.DataModelService = dataModelService;
            this.PackagePreparationMgr = packagePreparationMgr;
            this.InstallParameterPreparationService = installParameterPreparationService;

            this.authenticationManager = authenticationManager;
            this.authenticationManager.AuthenticationChanged += (a, b) =>
            {
                CommandManager.InvalidateRequerySuggested();
            };

            // DiskSpaceVm receives this tab as its controller.
            this.DiskSpaceVm = new DiskSpaceVm(this);

            // PublisherThread means the handler runs on whichever thread publishes the event.
            this.GetEvent<DataModelChangedEvent>().Subscribe(OnDataModelChanged, Utilities.Events.ThreadOption.PublisherThread);
            // The filter delivers only check events whose ParentVm is this tab, so checks made in
            // other tabs are ignored.
            this.GetEvent<TreeNodeCheckedEvent>().Subscribe(OnTreeNodeChecked, e => e.ParentVm == this);
            this.GetEvent<Interface.LicensesChangedEvent>().Subscribe(OnRefreshLicenseState, Utilities.Events.ThreadOption.PublisherThread);

            this.Products = new ObservableCollection<ProductVm>();
            // Both commands share CanContinue, so the command line can only be created when
            // Continue would also be allowed.
            this.ContinueCommand = new RelayCommand((_) => { Continue(); }, (_) => { return CanContinue(); });
            this.CreateCommandLineCommand = new RelayCommand(CreateCommandLine, (_) => { return CanContinue(); });
            this.OpenTermsAndConditionsCommand = new RelayCommand((_) => { ExternalCommands.OpenTermsAndConditions(); });
        }

        #endregion

        #region Methods

        /// <summary>
        /// The disk-space notification state is cleared before the base start logic runs.
        /// </summary>
        public override void Start()
        {
            DiskSpaceVm.ResetDiskSpaceNotificationStatus();
            base.Start();
        }

        /// <summary>
        /// Default node state is visible, enabled and checked with a checkbox, and with no required
        /// or installed mark. Subclasses override this to apply their own rules.
        /// </summary>
        public virtual void SetNodeProperties(TreeNodeVm treeNode, bool initNode)
        {
            treeNode.RequiredMarkVisible = false;
            treeNode.InstalledMarkVisible = false;
            treeNode.CheckBoxVisible = true;
            treeNode.IsEnabled = true;
            treeNode.IsChecked = true;
            treeNode.IsVisible = true;
        }

        /// <summary>
        /// Accepts every data model, so every node gets a view model.
        /// </summary>
        public bool CreateVm(ITreeNodeDataModel dataModel)
        {
            return true;
        }

        public abstract long GetRequiredDiskSpace();

        protected abstract void OnRefreshLicenseState();

        protected abstract void Continue();

        protected virtual void CreateCommandLine(object sender)
        {
        }

        /// <summary>
        /// Returning false keeps a version out of GetProducts entirely, because the version then
        /// has no categories.
        /// </summary>
        protected abstract bool ConsiderVersion(ProductVersionDataModel version);

        /// <summary>
        /// Called once per distinct package id in a category with that category's full package
        /// list, and returns the packages to keep for that id.
        /// </summary>
        protected abstract IEnumerable<PackageDataModel> GetApplicablePackages(ProductVersionDataModel version, IList<PackageDataModel> packages, string packageId);

        protected abstract string GetContinueButtonText();

        protected virtual void OnDataModelChanged(DataModelEventArgs e)
        {
            DiskSpaceVm.ResetDiskSpaceNotificationStatus();
        }

        protected void Login()
        {
            authenticationManager.StartAuthenticationAsync();
        }

        /// <summary>
        /// Returns the Configure text only if a version is selected and the graph of packages to
        /// install has configurable installation parameters. Otherwise it returns an empty string.
        /// </summary>
        protected string CheckContinueButtonTextForConfiguration()
        {
            if (SelectedProductVersion is not null)
            {
                var graph = BuildInstallationGraph(SelectedProductVersion?.AllPackages);

                if (graph is not null)
                {
                    if (InstallParameterPreparationService.HasConfigurableInstallationParameters(graph, SelectedProductVersion?.DataModel))
                    {
                        return StringResources.Configure;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Starts from packages that are checked and not installed, treating an unknown (null)
        /// check state as unchecked. Each package contributes its prerequisite graph, limited to
        /// prerequisites that are not yet installed. With nothing selected, the result is an empty
        /// graph.
        /// </summary>
        protected PackageGraph BuildInstallationGraph(IEnumerable<PackageVm> allPackages)
        {
            var fullGraph = new PackageGraph();

            IEnumerable<PackageDataModel> selectedPackages =
                from p in allPackages
                where p.IsChecked.GetValueOrDefault() && !p.IsInstalled
                select p.PackageDataModel;

            foreach (PackageDataModel package in selectedPackages)
            {
                var graph = package.GetPrerequisiteGraph((PackageDataModel p) => !p.IsInstalled);
                fullGraph.Add(graph);
            }

            return fullGraph;
        }

        /// <summary>
        /// Clears the current state on the synchronization context, builds a ProductVm for each
        /// product on thread-pool tasks, awaits them all, and then adds the results on the
        /// synchronization context.
        /// </summary>
        protected async Task UpdateViewModels(IList<ProductDataModel> products, IEnumerable<Customization.ProductFilter> productFilters)
        {
            SendToSynchronizationContext(() =>
            {
                SelectedProductVersion = null;
                Products.Clear();
                DiskSpaceVm.ResetDiskSpaceNotificationStatus();
            });

            List<Task<ProductVm>> productTasks = new List<Task<ProductVm>>();

            // With filters, only products whose Id matches a filter Id (ignoring case) are built,
            // using that filter's version filter. For example, products A, B and C with filters
            // "a" and "c" give two tasks, and B is skipped. Without filters, every product gets
            // the all-versions filter.
            if (productFilters.Any())
            {
                foreach (ProductDataModel product in products)
                {
                    Customization.ProductFilter? productFilter = productFilters.FirstOrDefault(
                        (f) => f.Id.Equals(product.Id, StringComparison.OrdinalIgnoreCase));

                    if (productFilter != null)
                    {
                        var configuredVersionFilter = productFilter.VersionFilter;

                        productTasks.Add(Task<ProductVm>.Run(() =>
                        {
                            ProductVm productViewModel = new ProductVm(configuredVersionFilter)
                            {
                                IsEnabled = true,
                                DataModel = product
                            };

                            // Init runs on a thread-pool thread inside the task, not on the
                            // synchronization context.
                            productViewModel.Init(this);
                            return productViewModel;
                        }));
                    }
                }
            }
            else
            {
                foreach (ProductDataModel product in products)
                {
                    var allVersionFilter = Customization.ProductVersionFilter.GetAllProductVersionFilter();

                    productTasks.Add(Task<ProductVm>.Run(() =>
                    {
                        ProductVm productViewModel = new ProductVm(allVersionFilter)
                        {
                            IsEnabled = true,
                            DataModel = product
                        };

                        productViewModel.Init(this);
                        return productViewModel;
                    }));
                }
            }

            // Task.WhenAll returns the results in the order the tasks were added, so Products
            // keeps the input order.
            ProductVm[] productViewModels = await Task.WhenAll(productTasks);

            for (int i = 0; i < productViewModels.Length; i++)
            {
                ProductVm productViewModel = productViewModels[i];

                // Products that end up with no versions are not added.
                if (productViewModel.ProductVersions.Any())
                {
                    // A version chosen for the product in the list becomes the tab's selected version.
                    productViewModel.PropertyChanged += (_, e) =>
                    {
                        // The hand-off happens only while the tab's current selection is one of
                        // this product's versions, so a SelectedVersion change in one product does
                        // not replace a selection belonging to another product.
                        if (e.PropertyName == nameof(ProductVm.SelectedVersion) && productViewModel.Versions.Contains(SelectedProductVersion))
                        {
                            SelectedProductVersion = productViewModel.SelectedVersion;
                        }
                    };
                    SendToSynchronizationContext(() => { Products.Add(productViewModel); });
                }
            }
        }

        /// <summary>
        /// Builds a pruned list of products, versions and categories, dropping any level that ends
        /// up empty: an empty category drops from its version, an empty version from its product,
        /// and an empty product from the result.
        /// </summary>
        protected IList<ProductDataModel> GetProducts(IEnumerable<ProductDataModel> products)
        {
            List<ProductDataModel> filteredProducts = new();

            foreach (ProductDataModel inputProduct in products)
            {
                ProductDataModel outputProduct = new ProductDataModel(inputProduct);

                foreach (ProductVersionDataModel inputVersion in inputProduct.Versions)
                {
                    // An out-of-support version is kept only if it is installed or the user
                    // setting shows out-of-support products.
                    if (!inputVersion.IsInstalled && inputVersion.IsOutOfSupport && !UserSettings.ShowOutOfSupportProducts)
                    {
                        continue;
                    }

                    ProductVersionDataModel outputVersion = new ProductVersionDataModel(inputVersion);

                    if (ConsiderVersion(inputVersion))
                    {
                        // Categories without visible packages are skipped before any package is
                        // considered.
                        foreach (CategoryDataModel inputCategory in inputVersion.Categories.Where(c => c.HasVisiblePackages))
                        {
                            CategoryDataModel outputCategory = new CategoryDataModel(inputCategory);

                            // Distinct ids mean a category holding packages X, X and Y calls
                            // GetApplicablePackages twice: once for X and once for Y.
                            foreach (string packageId in inputCategory.Packages.Select(p => p.Id).Distinct())
                            {
                                IEnumerable<PackageDataModel> packages = GetApplicablePackages(inputVersion, inputCategory.Packages, packageId);
                                outputCategory.AddPackages(packages);
                            }

                            if (outputCategory.Packages.Any())
                            {
                                outputVersion.AddCategory(outputCategory);
                            }
                        }
                    }

                    if (outputVersion.Categories.Any())
                    {
                        outputProduct.Versions.Add(outputVersion);
                    }
                }

                if (outputProduct.Versions.Any())
                {
                    filteredProducts.Add(outputProduct);
                }
            }

            return filteredProducts;
        }

        /// <summary>
        /// Duplicates are dropped using PackageDataModelComparer before sizes are summed. For
        /// example, two entries equal under the comparer with size 100, plus one of size 50, give
        /// 150. Empty input gives 0.
        /// </summary>
        protected long GetRequiredDiskSpaceForDownload(IEnumerable<PackageDataModel> packagesToDownload)
        {
            HashSet<PackageDataModel> filteredPackagesToDownload = new HashSet<PackageDataModel>(new PackageDataModelComparer());

            foreach (PackageDataModel package in packagesToDownload)
            {
                filteredPackagesToDownload.Add(package);
            }

            return filteredPackagesToDownload.Sum(p => p.PackageMetadata.FileSize);
        }

        /// <summary>
        /// Collects the packages that the given packages list as uninstall targets, keeps those
        /// that are installed and can be uninstalled, and expands them into an uninstall graph. The
        /// expanded graph is filtered again with the same rule, so only installed, uninstallable
        /// packages are returned.
        /// </summary>
        protected List<PackageDataModel> GetPackagesToUninstallBeforeInstallation(IList<PackageDataModel> packages)
        {
            // packages that should be uninstalled since they will be replaced by a new package anyway
            var packagesToBeUninstalled = packages.SelectMany(x => x.UninstallPackages).Select(p => p.Package).Where(package => package.IsInstalled && package.CanBeUninstalled).ToList();

            return BuildUninstallationGraph(packagesToBeUninstalled).Where(package => package.IsInstalled && package.CanBeUninstalled).ToList();
        }

        private PackageGraph BuildUninstallationGraph(IEnumerable<PackageDataModel> selectedPackages)
        {
            var fullGraph = new PackageGraph();

            foreach (PackageDataModel package in selectedPackages)
            {
                // The always-true predicate lets the uninstall graph include every package it
                // reaches, and the caller applies the filter afterwards.
                var graph = package.GetUninstallGraph(_ => true);
                fullGraph.Add(graph);
            }

            return fullGraph;
        }

        /// <summary>
        /// Called for every package of the selected version after any tree-node check in this tab.
        /// The default does nothing.
        /// </summary>
        protected virtual void UpdateCheckState(PackageVm package)
        {
        }

        /// <summary>
        /// Starts at the node's parent, not the node itself, and returns the nearest ancestor of
        /// type T. Returns null when the root is passed without a match.
        /// </summary>
        protected virtual T? FindParentOfType<T>(TreeNodeVm childNode) where T : TreeNodeVm
        {
            TreeNodeVm currentNode = childNode.Parent;

            while (currentNode != null)
            {
                if (currentNode is T)
                {
                    return (T)currentNode;
                }

                currentNode = currentNode.Parent;
            }

            return null;
        }

        /// <summary>
        /// Every requery rewrites the button text and tooltip before deciding. Enabling requires
        /// accepted terms, a selected version, at least one package that is checked true (not null)
        /// and has no installed mark, and enough disk space.
        /// </summary>
        private bool CanContinue()
        {
            ContinueButtonContent = GetContinueButtonText();
            ContinueButtonToolTip = GetContinueTooltip();

            if (!TermsAndConditionsAccepted || SelectedProductVersion == null)
            {
                return false;
            }

            return SelectedProductVersion.AllPackages.Where(p => p.IsChecked == true && p.InstalledMarkVisible == false).Any() && DiskSpaceVm.HasEnoughDiskSpace;
        }

        /// <summary>
        /// Terms take priority over package selection. This check counts only enabled packages with
        /// a visible checkbox that are checked true. Null means no tooltip.
        /// </summary>
        private string GetContinueTooltip()
        {
            if (!TermsAndConditionsAccepted)
            {
                return StringResources.TermsAndConditionsMustBeAccepted;
            }

            if(SelectedProductVersion == null || !SelectedProductVersion.AllPackages.Any(p=>p.IsEnabled && p.CheckBoxVisible && p.IsChecked == true))
            {
                return StringResources.NoPackageIsSelectedYet;
            }

            return null;
        }

        /// <summary>
        /// Does not use the node passed in. Instead it revisits all packages of the selected
        /// version and then recomputes disk space. It does nothing when no version is selected.
        /// </summary>
        private void OnTreeNodeChecked(TreeNodeVm treeNode)
        {
            if (this.SelectedProductVersion is not null)
            {
                foreach (PackageVm package in this.SelectedProductVersion.AllPackages)
                {
                    UpdateCheckState(package);
                }

                this.DiskSpaceVm.UpdateRequiredDiskSpace();
            }
        }

        #endregion
    }
}
