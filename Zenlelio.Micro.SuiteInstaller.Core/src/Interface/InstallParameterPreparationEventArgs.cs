/*
 * Event data bundling the selected product version, the package lists to download, install and
 * uninstall, and an installation flag, all read-only once constructed.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public class InstallParameterPreparationEventArgs : EventArgs
    {
        /// <summary>
        /// The lists are stored by reference, not copied, so the raiser and the handlers share the
        /// same list objects and see any later change to them.
        /// </summary>
        public InstallParameterPreparationEventArgs(ProductVersionDataModel selectedProductVersion, IList<PackageDataModel> packagesToDownload, IList<PackageDataModel> packagesToInstall, IList<PackageDataModel> packagesToUninstall, bool isInstallation)
        {
            this.SelectedProductVersion = selectedProductVersion;
            this.PackagesToDownload = packagesToDownload;
            this.PackagesToInstall = packagesToInstall;
            this.PackagesToUninstall = packagesToUninstall;
            this.IsInstallation = isInstallation;
        }

        public ProductVersionDataModel SelectedProductVersion { get; }

        public IList<PackageDataModel> PackagesToDownload { get; }

        public IList<PackageDataModel> PackagesToInstall { get; }

        public IList<PackageDataModel> PackagesToUninstall { get; }

        public bool IsInstallation { get; }
    }
}
