/*
 * Works on an uninstall graph for a pending package. GetUninstallGraph returns it as a list of
 * UninstallPackageDataModel, and the two checks take that graph and a package to decide whether a
 * reboot is needed before installation and, given a job result, whether uninstalling a dependent
 * package failed.
 */
using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IProgressItemStateService
    {
        List<UninstallPackageDataModel> GetUninstallGraph(PackageDataModel pendingItem);

        bool RequiresRebootBeforeInstallation(IEnumerable<UninstallPackageDataModel> uninstallGraph, PackageDataModel package);

        bool IsUninstallationOfDependentPackageFailed(IEnumerable<UninstallPackageDataModel> uninstallGraph, PackageDataModel package, bool jobResult);
    }
}
