/*
 * Decides whether the packages chosen for installation expose any parameters the user can set, and
 * collects those parameters. It also relays a request to start configuring them to whoever
 * subscribes to StartConfiguration. Parameters come from each package's own InstallParameters and,
 * when present, from the selected product version's InstallParameters. Both sources are filtered
 * through that package's InstallData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class InstallParameterPreparationService : IInstallParameterPreparationService
    {
        public event EventHandler<InstallParameterPreparationEventArgs> StartConfiguration;

        public void StartInstallParameterConfiguration(InstallParameterPreparationEventArgs installParameterPreparationEventArgs)
        {
            // With no subscriber the request is dropped without notice.
            StartConfiguration?.Invoke(this, installParameterPreparationEventArgs);
        }

        /// <summary>
        /// Returns true at the first package that yields any parameter from either source; an empty
        /// package sequence gives false. A null product version, or one without parameters, is
        /// skipped.
        /// </summary>
        public bool HasConfigurableInstallationParameters(IEnumerable<PackageDataModel> selectedPackages, ProductVersionDataModel selectedProductVersion)
        {
            foreach (PackageDataModel package in selectedPackages)
            {
                List<InstallParameterBase> userConfigurableParameterVariables = package.InstallData.DiscoverUserConfigurableParameterVariables(package.InstallParameters);
                if (selectedProductVersion?.InstallParameters != null && package.InstallData.DiscoverUserConfigurableParameterVariables(selectedProductVersion.InstallParameters).Any())
                {
                    return true;
                }

                if (userConfigurableParameterVariables.Any())
                {
                    return true;
                }
            }

            return false;
        }

        public List<InstallParameterBase> GetUserConfigurableParameters(IEnumerable<PackageDataModel> packagesToInstall, ProductVersionDataModel selectedProductVersion)
        {
            var userConfigrableParametersToInstall = new List<InstallParameterBase>();
            foreach (PackageDataModel packageDataModel in packagesToInstall)
            {
                // Product-version parameters are discovered once per package, so three packages
                // can add three batches from the same product version. Nothing is removed as a
                // duplicate.
                userConfigrableParametersToInstall.AddRange(packageDataModel.InstallData.DiscoverUserConfigurableParameterVariables(packageDataModel.InstallParameters));

                if (selectedProductVersion.InstallParameters != null)
                {
                    userConfigrableParametersToInstall.AddRange(packageDataModel.InstallData.DiscoverUserConfigurableParameterVariables(selectedProductVersion.InstallParameters));
                }
            }

            return userConfigrableParametersToInstall;
        }
    }
}
