/*
 * Declares the manager of installed products. WaitUntilInitializationCompleted is synchronous and
 * returns nothing, and install and uninstall each take a download directory and a package and
 * return a Guid.
 */
using System;
using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IInstalledProductsManager : IManager
    {
        List<ProductDataModel> InstalledProducts { get; }

        void WaitUntilInitializationCompleted();

        Guid InvokeInstall(string downloadDirectory, PackageDataModel package);

        Guid InvokeUninstall(string downloadDirectory, PackageDataModel package);
    }
}
