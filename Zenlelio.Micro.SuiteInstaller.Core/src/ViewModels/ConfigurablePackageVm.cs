/*
 * Row model for a package with a post-installation configuration. Setting DataModel fills
 * Description and Id. The configure command opens the package's configuration path through
 * IConfigurationService and reports failures in an error box.
 */
using System;
using System.Windows.Input;

using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public class ConfigurablePackageVm : ViewModelBase
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly PackageDataModel dataModel;

        public ConfigurablePackageVm()
        {
            OpenConfigurationCommand = new RelayCommand(_ => OpenConfiguration());
        }

        public PackageDataModel DataModel
        {
            get => dataModel;
            // The init accessor dereferences value, so the model must be non-null when the object
            // is initialized.
            init
            {
                dataModel = value;
                this.Description = dataModel.Name;
                this.Id = dataModel.Id;
            }
        }

        public string Description { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// An Id of X gives the automation id ConfigureIcon_X.
        /// </summary>
        public string ConfigurationButtonAutomationId => "ConfigureIcon_" + Id;

        public ICommand OpenConfigurationCommand { get; }

        /// <summary>
        /// Resolved from the service locator on each access.
        /// </summary>
        private IConfigurationService ConfigurationService => ServiceLocator.GetInstance<IConfigurationService>();

        private void OpenConfiguration()
        {
            try
            {
                ConfigurationService.OpenConfiguration(DataModel.PostInstallationConfigurationPath);
            }
            catch (Exception e)
            {
                // Any exception from opening the configuration is logged, and its message is shown
                // to the user.
                logger.Error("Configuration path error", e);

                MISADEXMessageBox.ShowDialog(StringResources.ConfigurationError, e.Message, MessageBoxType.Error);
            }
        }
    }
}
