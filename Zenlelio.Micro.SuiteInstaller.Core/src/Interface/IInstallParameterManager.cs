/*
 * Declares the manager of install parameters for installed packages: it saves them after install,
 * optionally to a temporary file, removes them after uninstall or when unused, and reads them
 * back. GetSavedValueOfInstallParameter returns nothing, so any value it finds can reach the
 * caller only through the InstallParameterBase passed in.
 */
using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;
using Zenlelio.Micro.SuiteInstaller.Core.Managers;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IInstallParameterManager : IManager
    {
        InstalledProductWithParameters InstalledProductsWithParameters { get; }

        /// <summary>
        /// saveToTemp defaults to false. The temporary copy is the counterpart of
        /// ReadSavedInstallParametersFromTemporaryFile and RemoveTemporarySavedParametersFile.
        /// </summary>
        void SaveInstallParametersOfInstalledPackage(PackageDataModel packageDataModel, bool saveToTemp = false);

        void RemoveInstallParametersOfUninstalledPackage(PackageDataModel packageDataModel);

        void RemoveUnusedSavedInstallParameters();

        void GetSavedValueOfInstallParameter(InstallParameterBase installParameter, ProductVersionDataModel version);

        void ApplyInstallParameterValues(IList<PackageDataModel> packagesToInstall, ProductVersionDataModel version);

        void RemoveTemporarySavedParametersFile();

        void ReadSavedInstallParametersFromTemporaryFile();
    }
}
