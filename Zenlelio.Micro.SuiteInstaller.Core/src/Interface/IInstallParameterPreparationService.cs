/*
 * Declares the preparation step for install parameters. Callers ask whether the selected packages
 * of a product version have configurable parameters and fetch them as a list of
 * InstallParameterBase. StartInstallParameterConfiguration takes the same
 * InstallParameterPreparationEventArgs type that the StartConfiguration event carries.
 */
using System;
using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IInstallParameterPreparationService
    {
        event EventHandler<InstallParameterPreparationEventArgs> StartConfiguration;

        void StartInstallParameterConfiguration(InstallParameterPreparationEventArgs installParameterPreparationEventArgs);

        bool HasConfigurableInstallationParameters(IEnumerable<PackageDataModel> selectedPackages, ProductVersionDataModel selectedProductVersion);

        List<InstallParameterBase> GetUserConfigurableParameters(IEnumerable<PackageDataModel> packagesToInstall, ProductVersionDataModel selectedProductVersion);
    }
}
