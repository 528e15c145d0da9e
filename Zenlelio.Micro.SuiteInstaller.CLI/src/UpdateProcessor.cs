/*
 * Brings the installer's own product up to date in its offline download folder. UpdateProduct
 * loads the package database and requires authentication for non-local providers unless bypassed.
 * It then asks RequiresMigration whether the folder holds an old offline package database or an
 * older installer package, and returns Success at once if not. Otherwise it collects the own
 * product's packages with their prerequisites that still need downloading. Four steps follow, each
 * returning its own failure code: the offline database action, the customization config copy, the
 * file preparation stage and verification. The constructor stores the download path in the user
 * settings, and the filesystem access goes through IFileSystem.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Abstractions;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Core.Action;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.CLI;

internal class UpdateProcessor : Processor
{
    private readonly UpdateOptions options;
    private readonly IFileSystem fileSystem;
    private readonly IPackagePreparationService packagePreparationService;
    private readonly AutoResetEvent postInstallationFinished = new(false);

    public UpdateProcessor(UpdateOptions updateOptions)
    {
        this.options = updateOptions;
        // Unlike uninstall, the download path is passed to the user settings here.
        UserSettings.SetCommandLineOptions(updateOptions.Provider, options.DownloadPath);

        this.fileSystem = ServiceLocator.GetInstance<IFileSystem>();
        packagePreparationService = ServiceLocator.GetInstance<IPackagePreparationService>();
        ServiceLocator.GetInstance<IEventBus>()
                      .GetEvent<PostInstallationJobCompletionEvent>()
                      .Subscribe(OnPostInstallationJobCompletion);
    }

    public override string UseCase => StringResources.Update;

    public async Task<ResultCode> UpdateProduct()
    {
        if (!await LoadPackageDb(options.Provider))
        {
            OutputWriter.WriteError("Package database could not be loaded. Aborted");
            return ResultCode.NoPackageDatabase;
        }

        // Authentication is required only for non-local providers, unless the bypass option is
        // set. As in install, the provider is loaded first, so the check concerns the one given on
        // the command line.
        if (!DataModelService.ActiveProvider.IsLocal && !AuthenticationManager.IsAuthenticated && !options.BypassZenlelioId)
        {
            OutputWriter.WriteError("Not authenticated! You have to authenticate first in ZenlelioMicroscopyInstaller.");
            return ResultCode.NotAuthenticated;
        }
        
        // When no old database or installer is found, nothing is downloaded.
        if (!RequiresMigration())
        {
            OutputWriter.WriteInfo("Already up to date.");
            return ResultCode.Success;
        }

        var misadexPackages = GetMisadexPackages().ToList();

        if (!WritePackageList(misadexPackages, "update"))
        {
            return ResultCode.Success;
        }

        // The order is fixed: the offline database is created, then the customization config is
        // copied, then files are prepared and verified. A failure at any step skips the later
        // ones.
        if (!new OfflineDbAction().Execute())
        {
            OutputWriter.WriteError("Offline database creation stage failed, update aborted");
            return ResultCode.OfflineDbFailed;
        }

        if (!new CopyCustomizationConfigAction().Execute())
        {
            OutputWriter.WriteError("Copy customization config stage failed, installation aborted");
            return ResultCode.CopyCustomizationConfigFailed;
        }

        // The packages not yet downloaded are all fetched at once.
        if (!ExecuteStage(Stage.PrepareFiles, misadexPackages, kickOffAllPackages: true))
        {
            OutputWriter.WriteError("Download stage failed, installation aborted");
            return ResultCode.FilePreparationStageFailed;
        }

        if (!VerifyPackages(misadexPackages, options.SkipVerification))
        {
            OutputWriter.WriteError("Package verification failed.");
            return ResultCode.FilePreparationStageFailed;
        }

        return ResultCode.Success;
    }

    private void OnPostInstallationJobCompletion()
    {
        postInstallationFinished.Set();
    }
    
    /// <summary>
    /// The checks run in order. If OfflinePackageDatabase.upd exists and has an old schema, the
    /// result is true. If the .upd file is absent but OfflinePackageDatabase.json exists, the
    /// result is also true. Otherwise, whether the .upd is current or neither file exists, the
    /// installer packages decide. For example, a folder holding only the .json file gives true,
    /// while a .upd with schema 21 leads on to the installer check. An exception is reported and
    /// yields false.
    /// </summary>
    private bool RequiresMigration()
    {
        var isMigrationNeeded = false;

        try
        {
            // The first package of the own product is the reference version. It is null when there
            // is no own product or it has no packages.
            var latestMisadexPackage = DataModelService.OwnProduct?.AllPackages.FirstOrDefault();

            var filePath = options.DownloadPath.JoinPath("OfflinePackageDatabase.upd");

            if (fileSystem.File.Exists(filePath))
            {
                isMigrationNeeded = IsOldPackageDatabase(filePath);
                if (isMigrationNeeded)
                {
                    return true;
                }
            }
            else
            {
                filePath = options.DownloadPath.JoinPath("OfflinePackageDatabase.json");
                if (fileSystem.File.Exists(filePath))
                {
                    return true;
                }
            }

            if (!isMigrationNeeded)
            {
                isMigrationNeeded = HasOldInstallerPackage(latestMisadexPackage);
            }
        }
        catch (Exception exc)
        {
            OutputWriter.WriteError($"Migrating offline package database and installer failed {exc}");
        }

        return isMigrationNeeded;
    }

    /// <summary>
    /// Scans each immediate subdirectory of the download path, recursively, for the installer .msi.
    /// For each one it reads the .downloadMutex file that sits beside it. A missing mutex file,
    /// text that does not match, or a logged version older than the reference returns true. An
    /// equal or newer version moves on to the next file. The result is false when the path is empty
    /// or absent, no .msi exists, all versions are current, or an exception is caught.
    /// </summary>
    private bool HasOldInstallerPackage(PackageDataModel? latestMisadexPackage)
    {
        try
        {
            if (options.DownloadPath.IsNullOrEmpty() || !fileSystem.Directory.Exists(options.DownloadPath))
            {
                return false;
            }

            // Without Multiline, ^ matches only at the start of the whole file text. Singleline
            // lets the lazy group run across lines up to the first ")'!". Group 1 captures the
            // text after "Microscopy.Installer ".
            var regex = new Regex(@"^\[\d{4}-\d{2}-\d{2}\s\d{2}:\d{2}:\d{2}\]\sExecuted\ssuccessfully\s'Deployment\sJob\s\(Microscopy.Installer\s(.*?)\)'!", RegexOptions.Singleline);

            foreach (var directory in fileSystem.Directory.GetDirectories(options.DownloadPath))
            {
                foreach (var file in fileSystem.Directory.GetFiles(directory, "ZenlelioMicroscopyInstaller.msi", SearchOption.AllDirectories))
                {
                    // Replaces the .msi extension, so the mutex file must sit in the same folder
                    // with the same base name.
                    var executionFile = fileSystem.Path.ChangeExtension(file, ".downloadMutex");
                    if (!fileSystem.File.Exists(executionFile))
                    {
                        OutputWriter.WriteWarning("Can't check MISADEX package version - no .downloadMutex file found!");

                        return true;
                    }

                    var logString = fileSystem.File.ReadAllText(executionFile);

                    var match = regex.Match(logString);

                    if (match.Success && match.Groups.Count > 1)
                    {
                        // Version throws on a capture that is not a version, and the catch then
                        // returns false.
                        var installerPackageVersion = new Version(match.Groups[1].Value);

                        // A null latestMisadexPackage makes this throw; the catch returns false.
                        if (installerPackageVersion >= latestMisadexPackage!.Version)
                        {
                            continue;
                        }

                        OutputWriter.WriteInfo($"Found old MISADEX package with version '{installerPackageVersion}' in '{directory}'.");
                    }
                    else
                    {
                        return true;
                    }

                    // Reached only for an older version, after it has been logged.
                    return true;
                }
            }
        }
        catch (Exception exc)
        {
            OutputWriter.WriteError($"Migrating offline package database and installer failed {exc}");
        }
        return false;
    }

    /// <summary>
    /// Reads the schema version from the file text. A missing version, or one below 21, counts as
    /// old. For example, 20 gives true and 21 gives false. A read or parse failure is reported and
    /// gives false.
    /// </summary>
    private bool IsOldPackageDatabase(string offlineDbPath)
    {
        try
        {
            var packageDbSerializer = new PackageDbSerializer();

            var text = fileSystem.File.ReadAllText(offlineDbPath);
            var schemaVersion = packageDbSerializer.ReadSchemaVersion(text);
            
            if (schemaVersion == null || schemaVersion < 21)
            {
                OutputWriter.WriteInfo($"Found old offline package database file '{offlineDbPath}' (schema version {schemaVersion?.ToString() ?? "NULL"}).");
                return true;
            }
        }
        catch (Exception e)
        {
            OutputWriter.WriteError($"Checking offline package database file '{offlineDbPath}' failed {e}");
        }

        return false;
    }
    
    /// <summary>
    /// Builds a prerequisite graph for each own-product package. It passes a filter that is true
    /// for packages still needing a download, and merges the graphs in one PackageGraph. The result
    /// is copied into a set using PackageDataModelComparer, so packages shared between graphs
    /// appear once. The set is empty when there is no own product, the product has no packages, or
    /// an exception occurs.
    /// </summary>
    private HashSet<PackageDataModel> GetMisadexPackages()
    {
        var allPackages = new HashSet<PackageDataModel>(new PackageDataModelComparer());

        try
        {
            var ownProduct = DataModelService.OwnProduct;
            var latestPackage = ownProduct?.AllPackages.FirstOrDefault();
            if (ownProduct != null && latestPackage != null)
            {
                var prerequisiteFinder = new PackageGraph();
                foreach (var package in ownProduct.AllPackages)
                {
                    var graph = package.GetPrerequisiteGraph(p => !IsDownloaded(p));
                    prerequisiteFinder.Add(graph);
                }

                foreach (var package in prerequisiteFinder)
                {
                    allPackages.Add(package);
                }
            }
        }
        catch (Exception e)
        {
            OutputWriter.WriteError($"An exception occured while getting MISADEX and its prerequisite packages: {e}");
        }

        return allPackages;
    }

    /// <summary>
    /// True when the preparation service reports that no download is required.
    /// </summary>
    private bool IsDownloaded(PackageDataModel p)
    {
        return !packagePreparationService.DownloadRequired(p);
    }
}
