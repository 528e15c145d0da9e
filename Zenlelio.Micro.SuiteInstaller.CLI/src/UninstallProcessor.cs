/*
 * Uninstalls a product's packages from the command line. UninstallProduct loads the package
 * database for the chosen provider and resolves the product version. It then picks the requested
 * packages, or all of them, that are installed and uninstallable. Their files are prepared and
 * verified, and the execute stage runs with the packages ordered by type. The method then blocks
 * until the post-installation completion event arrives. The constructor subscribes to that event
 * before any work starts, and the handler releases the wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.CLI;

internal class UninstallProcessor : Processor
{
    private readonly UninstallOptions options;
    
    /// <summary>
    /// Starts unsignaled and is set by the event handler. An AutoResetEvent stays signaled until
    /// one waiter passes, so a completion raised before WaitOne still releases it.
    /// </summary>
    private readonly AutoResetEvent postInstallationFinished = new(false);

    public UninstallProcessor(UninstallOptions uninstallOptions)
    {
        options = uninstallOptions;
        // Uninstall passes null where update passes its download path.
        UserSettings.SetCommandLineOptions(uninstallOptions.Provider, null);

        ServiceLocator.GetInstance<IEventBus>()
                      .GetEvent<PostInstallationJobCompletionEvent>()
                      .Subscribe(OnPostInstallationJobCompletion);
    }

    public override string UseCase => StringResources.Uninstall;

    public async Task<ResultCode> UninstallProduct()
    {
        if (!await LoadPackageDb(options.Provider))
        {
            Console.WriteLine("Package database could not be loaded. Aborted");
            return ResultCode.NoPackageDatabase;
        }


        var productVersion = GetProductVersion(options.Product);

        if (productVersion == null)
        {
            OutputWriter.WriteError("Product " + options.Product + " could not be found in package database.");
            return ResultCode.ProductVersionNotFound;
        }

        OutputWriter.WriteInfo($"Uninstalling product: {productVersion.Product} {productVersion.Version}");

        var selectedPackagesToUninstall = GetSelectedPackagesForUninstall(productVersion, options.Packages);

        var packagesToDownload = new List<PackageDataModel>();
        var allPackagesToUninstall = new List<PackageDataModel>();

        var packagePreparationService = ServiceLocator.GetInstance<IPackagePreparationService>();
        // Packages that are not installed, or cannot be uninstalled, are skipped without a
        // message.
        foreach (var package in selectedPackagesToUninstall.Where(p => p.IsInstalled && p.CanBeUninstalled))
        {
            // A package is queued for preparation only if the service is not already downloading
            // it and no queued package has equal download data. It joins the uninstall list either
            // way. For example, two packages with equal download data give one preparation entry
            // and two uninstall entries.
            bool alreadyAddedDownload = packagePreparationService.IsDownloading(package);

            bool sameDownloadQueued = packagesToDownload.Any(p => p.DownloadData.IsEqual(package.DownloadData));

            if (!alreadyAddedDownload && !sameDownloadQueued)
            {
                packagesToDownload.Add(package);
            }
            allPackagesToUninstall.Add(package);
        }

        // A false result from WritePackageList ends the run with Success and nothing uninstalled.
        if (!WritePackageList(allPackagesToUninstall, "uninstall"))
        {
            return ResultCode.Success;
        }

        // All files are prepared at once; a package whose files are already present needs no
        // download.
        if (!ExecuteStage(Stage.PrepareFiles, packagesToDownload, kickOffAllPackages: true))
        {
            OutputWriter.WriteError("Download stage failed, installation aborted");
            return ResultCode.FilePreparationStageFailed;
        }

        if (!VerifyPackages(packagesToDownload, options.SkipVerification))
        {
            OutputWriter.WriteError("Package verification failed.");
            return ResultCode.FilePreparationStageFailed;
        }

        // Packages run in descending order of their PackageType value, so the highest enum value
        // goes first.
        var packagesToUninstall = allPackagesToUninstall
                                 .OrderByDescending(p => p.PackageMetadata.PackageType)
                                 .ToArray();

        if (!ExecuteStage(Stage.Execute, null, false, packagesToUninstall))
        {
            OutputWriter.WriteError("Uninstall stage failed");
            return ResultCode.ExecutionStageFailed;
        }

        // Waits with no timeout, so the method returns only after the completion event fires.
        postInstallationFinished.WaitOne();

        OutputWriter.WriteSuccess("Deinstallation of all packages successful");

        // A pending reboot only adds a warning. The result is still Success.
        if (RebootService.RebootRequired)
        {
            OutputWriter.WriteWarning("Windows should be restarted to complete the installation.");
        }

        return ResultCode.Success;
    }

    /// <summary>
    /// With names given, each one is looked up through FindPackage. A missing name is reported and
    /// skipped rather than failing the run. For example, ["A", "X"] with X unknown returns only A
    /// and prints an error for X. If every name is missing, the result is an empty list. With no
    /// names, all packages of the product version are returned.
    /// </summary>
    private IEnumerable<PackageDataModel> GetSelectedPackagesForUninstall(ProductVersionDataModel productVersion,
                                                                          IEnumerable<string> packages)
    {
        if (packages.Any())
        {
            var foundPackages = new List<PackageDataModel>();
            foreach (string packageName in packages)
            {
                var packageToUninstall = FindPackage(productVersion, packageName);
                if (packageToUninstall != null)
                {
                    foundPackages.Add(packageToUninstall);
                }
                else
                {
                    OutputWriter.WriteError("Package " + packageName + " not found");
                }
            }
            
            return foundPackages;
        }

        return productVersion.AllPackages;
    }

    private void OnPostInstallationJobCompletion()
    {
        postInstallationFinished.Set();
    }
}
