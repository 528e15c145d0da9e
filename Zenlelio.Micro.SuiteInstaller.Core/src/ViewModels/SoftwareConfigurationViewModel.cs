using System.Collections.Generic;
using System.Windows.Input;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Customization;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    /// <summary>
    /// Represents a view model for the software configuration screen that contains the update, install and uninstall view models.
    /// </summary>
    public class SoftwareConfigurationViewModel : ViewModelBase
    {
        public const string Id = "SoftwareConfigurationViewModel";

        readonly INavigationService navigationService;
        readonly List<TabViewModel> tabViewModels;
        readonly IUserSettings userSettings;

        public SoftwareConfigurationViewModel(
            UpdateTabViewModel updateTabViewModel,
            InstallTabViewModel installTabViewModel,
            UninstallTabViewModel uninstallTabViewModel,
            CommonMenuVm commonMenuVm,
            LicenseInfoVm licenseInfoVm,
            INavigationService navigationService,
            IUserSettings userSettings)
        {
            this.navigationService = navigationService;
            this.userSettings = userSettings;
            UpdateTabViewModel = updateTabViewModel;
            InstallTabViewModel = installTabViewModel;
            UninstallTabViewModel = uninstallTabViewModel;
            CommonMenuVm = commonMenuVm;
            LicenseInfoVm = licenseInfoVm;
            // The list order defines SelectedTab indices: 0 update, 1 install, 2 uninstall.
            // Reordering it changes which tab each index selects, including the default set below.
            tabViewModels = new List<TabViewModel>()
            {
                UpdateTabViewModel,
                InstallTabViewModel,
                UninstallTabViewModel,
            };

            // Runs after tabViewModels is built because the setter indexes into it; setting it
            // earlier would throw. Index 1 opens the screen on the install tab.
            SelectedTab = 1; //0 is for update

            DeleteProductFilterCommand = new RelayCommand(DeleteProductFilter);
        }
        #region Commands
        /// <summary>
        /// Delete a product filter command.
        /// </summary>
        public ICommand DeleteProductFilterCommand { get; }
        #endregion Commands

        /// <summary>
        /// Gets the update tab view model.
        /// </summary>
        public UpdateTabViewModel UpdateTabViewModel { get; }

        /// <summary>
        /// Gets the install tab view model.
        /// </summary>
        public InstallTabViewModel InstallTabViewModel { get; }

        /// <summary>
        /// Gets the uninstall tab view model.
        /// </summary>
        public UninstallTabViewModel UninstallTabViewModel { get; }

        /// <summary>
        /// Gets the common menu view model.
        /// </summary>
        public CommonMenuVm CommonMenuVm { get; }

        /// <summary>
        /// Gets the License information view model.
        /// </summary>
        public LicenseInfoVm LicenseInfoVm { get; }

        /// <summary>
        /// Gets or sets the selected tab.
        /// </summary>
        public int SelectedTab
        {
            get
            {
                return GetProperty(() => SelectedTab);
            }

            set
            {
                // SelectedModel is only reassigned when the index actually changes, so setting the
                // same value again leaves the selected model untouched.
                if (SetProperty(() => SelectedTab, value))
                {
                    // Any value outside 0 to 2 throws ArgumentOutOfRangeException from the list
                    // indexer after the property has already been stored.
                    SelectedModel = tabViewModels[value];
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected tab view model.
        /// </summary>
        public TabViewModel SelectedModel
        {
            get
            {
                return GetProperty(() => SelectedModel);
            }

            set
            {
                SetProperty(() => SelectedModel, value);
            }
        }

        /// <summary>
        /// Start the update, install and uninstall view models.
        /// </summary>
        public override void Start()
        {
            // The wait cursor covers the base start and all three tab starts and is released by
            // dispose even if one of them throws.
            using (new WaitCursor())
            {
                base.Start();
                // Tabs start in the same order as the list; a throw stops later tabs from
                // starting.
                UpdateTabViewModel.Start();
                InstallTabViewModel.Start();
                UninstallTabViewModel.Start();
            }
        }

        private void DeleteProductFilter(object sender)
        {
            // A parameter that is not a ProductFilter becomes null and is still passed on to the
            // install tab.
            var productFilter = sender as ProductFilter;
            InstallTabViewModel.RemoveProductFilter(productFilter);
        }
    }
}
