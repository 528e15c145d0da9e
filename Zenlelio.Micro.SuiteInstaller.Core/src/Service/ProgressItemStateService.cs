/*
 * Answers reboot and failure questions for a package by looking it up, by Id and Version, in the
 * flattened list of packages that must be uninstalled for it.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class ProgressItemStateService : IProgressItemStateService
    {
        public bool RequiresRebootBeforeInstallation(IEnumerable<UninstallPackageDataModel> uninstallGraph, PackageDataModel package)
        {
            return uninstallGraph.Any(p => p.Package.Id == package.Id && p.Package.Version == package.Version && p.RebootRequiredAfterUninstallation);
        }

        public bool IsUninstallationOfDependentPackageFailed(IEnumerable<UninstallPackageDataModel> uninstallGraph, PackageDataModel package, bool jobResult)
        {
            // True only when the job failed and the package is in the graph; a successful job
            // always gives false.
            return uninstallGraph.Any(p => p.Package.Id == package.Id && p.Package.Version == package.Version && !jobResult);
        }

        public List<UninstallPackageDataModel> GetUninstallGraph(PackageDataModel package)
        {
            // Accepts every entry of the package's uninstall graph and flattens their
            // UninstallPackages lists into one list.
            return package.GetUninstallGraph(_ => true).SelectMany(pkg => pkg.UninstallPackages).ToList();
        }
    }
}
