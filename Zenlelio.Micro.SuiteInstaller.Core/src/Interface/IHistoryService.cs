/*
 * Records install and uninstall information for a package; each call returns a bool.
 */
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IHistoryService
    {
        bool WriteInstallInfo(PackageDataModel package);

        bool WriteUninstallInfo(PackageDataModel package);
    }
}
