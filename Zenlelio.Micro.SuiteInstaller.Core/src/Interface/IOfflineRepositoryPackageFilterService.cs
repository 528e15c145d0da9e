/*
 * Filters packages for an offline repository, with a flag for including installed ones, decides
 * per product version whether it is considered, and returns the local provider's download
 * directory.
 */
using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Core.DataModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IOfflineRepositoryPackageFilterService
    {
        IEnumerable<PackageDataModel> FilterPackages(IEnumerable<PackageDataModel> packages, bool includeInstalledPackages);

        bool ConsiderProductVersion(ProductVersionDataModel version);

        string GetLocalProviderDownloadDirectory();

    }
}
