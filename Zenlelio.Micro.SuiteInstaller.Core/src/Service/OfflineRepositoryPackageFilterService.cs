/*
 * Limits package and product version lists to what is present in the Downloads folder of a local
 * package provider. GetLocalProviderDownloadDirectory yields that folder, or an empty string when
 * the active provider is not local or cannot be read. With an empty string, both filters treat
 * every package as unavailable. The package preparation service decides whether a package is
 * downloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class OfflineRepositoryPackageFilterService : IOfflineRepositoryPackageFilterService
    {
        private readonly IPackagePreparationService packagePreparationService;
        private readonly IDataModelService dataModelService;
        private static readonly ILog logger = LoggerFactory.GetLogger();

        public OfflineRepositoryPackageFilterService(IDataModelService dataModelService, IPackagePreparationService packagePreparationService)
        {
            this.dataModelService = dataModelService;
            this.packagePreparationService = packagePreparationService;
        }

        /// <summary>
        /// Returns a set, so a package passed twice appears once. With includeInstalledPackages,
        /// installed packages are kept even when they are not downloaded.
        /// </summary>
        public IEnumerable<PackageDataModel> FilterPackages(IEnumerable<PackageDataModel> packages, bool includeInstalledPackages)
        {
            var localProviderDownloadDirectory = GetLocalProviderDownloadDirectory();
            var returnList = new HashSet<PackageDataModel>();
            if (!string.IsNullOrEmpty(localProviderDownloadDirectory))
            {
                foreach (var package in packages)
                {
                    var isPackageDownloaded = packagePreparationService.IsDownloaded(package, localProviderDownloadDirectory);
                    if (includeInstalledPackages)
                    {
                        if (isPackageDownloaded || package.IsInstalled)
                        {
                            returnList.Add(package);
                        }
                    }
                    else if (isPackageDownloaded)
                    {
                        returnList.Add(package);
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// When a version has base packages, only they decide, so an undownloaded base package with
        /// a downloaded add-on gives false. Only a version with no base packages falls back to
        /// checking all its packages.
        /// </summary>
        public bool ConsiderProductVersion(ProductVersionDataModel version)
        {
            var downloadDirectory = GetLocalProviderDownloadDirectory();
            if (!string.IsNullOrEmpty(downloadDirectory))
            {
                var basePackages = version.AllPackages.Where(p => p.IsBasePackage).ToList();
                if (basePackages.Any(p => packagePreparationService.IsDownloaded(p, downloadDirectory)))
                {
                    return true;
                }

                if (!basePackages.Any() && version.AllPackages.Any(p => packagePreparationService.IsDownloaded(p, downloadDirectory)))
                {
                    return true;
                }
            }

            return false;
        }

        public string GetLocalProviderDownloadDirectory()
        {
            try
            {
                if (dataModelService.ActiveProvider.IsLocal)
                {
                    // The Downloads folder sits beside the provider's Url; if GetDirectoryName
                    // yields D:\Repo, the result is D:\Repo\Downloads.
                    return PathExtension.GetDirectoryName(dataModelService.ActiveProvider.Url) + "\\Downloads";
                }
            }
            catch (Exception ex)
            {
                // Errors, such as a missing active provider, are logged and turned into the
                // empty-string result.
                logger.Error("Error occurred when getting the download directory of local provider: "+ ex.Message);
            }

            return string.Empty;
        }
    }
}
