/*
 * Prepares an offline installation folder. It fetches the setup executable into the offline root
 * and removes other copies of the installer's own package from the download directory. It then
 * writes the current package database as a file and reports the file's size. Folder locations come
 * from user settings on every access. Package data comes from DataModelService, which is assigned
 * through its property after construction and must be set before CreateOfflineDatabase runs.
 * Cleanup and the database write catch their own exceptions, so a failed cleanup does not stop the
 * database from being written.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Abstractions;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using PackageDbSerializer = Zenlelio.Micro.SuiteInstaller.Base.Metadata.PackageDbSerializer;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class OfflineDbService: IOfflineDbService
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();
        private readonly IFileSystemEx fileSystem;
        private readonly IUserSettings userSettings;

        public OfflineDbService(IFileSystemEx fileSystem, IUserSettings userSettings)
        {
            this.fileSystem = fileSystem;
            this.userSettings = userSettings;
        }

        public IDataModelService DataModelService { get; set; }

        private string OfflineRootFolder => userSettings.OfflineRootFolder;

        private string LegacyOfflinePackageDbFilename => PathExtension.JoinPath(OfflineRootFolder, "OfflinePackageDatabase.json");

        private string OfflinePackageDbFilename => PathExtension.JoinPath(OfflineRootFolder, "OfflinePackageDatabase.upd");

        /// <summary>
        /// The root folder must exist before Setup.exe is retrieved into it, and stale installer
        /// folders are removed before the database is written. Returns the database file's length
        /// in bytes, or 0 when writing failed.
        /// </summary>
        public long CreateOfflineDatabase()
        {
            Directory.CreateDirectory(OfflineRootFolder);

            ExternalCommands.RetrieveSetupExeToDownloadTarget(PathExtension.JoinPath(OfflineRootFolder, "Setup.exe"));

            DeleteLegacyMisadexPackages();

            return WriteOfflineDatabase();
        }

        /// <summary>
        /// A missing source counts as success and copies nothing. An existing target is
        /// overwritten, and file system errors are not caught, so they reach the caller. The method
        /// never returns false.
        /// </summary>
        public bool CopyCustomizationConfig(string sourceFilePath, string targetFilePath)
        {
            if (!fileSystem.File.Exists(sourceFilePath))
            {
                logger.Info("Config file is not found in the local machine: " + sourceFilePath);
                return true;
            }

            var configTargetDirectory = fileSystem.Path.GetDirectoryName(targetFilePath);

            if (!fileSystem.Directory.Exists(configTargetDirectory))
            {
                fileSystem.Directory.CreateDirectory(configTargetDirectory);
                logger.Info("Config file target directory is created: " + configTargetDirectory);
            }

            fileSystem.File.Copy(sourceFilePath, targetFilePath, true);
            logger.Info("Config file is copied from " + sourceFilePath + " to " + targetFilePath);

            return true;
        }

        private long WriteOfflineDatabase()
        {
            DeleteLegacyOfflineDatabase();

            var path = PathExtension.JoinPath(OfflineRootFolder, OfflinePackageDbFilename);

            try
            {
                var serializer = new PackageDbSerializer();
                var packageDbMetadata = DataModelService.PackageDb.PackageDbMetadata;
                // Serialization happens before anything is written, so a failure here leaves the
                // previous database file in place.
                var json = serializer.SerializeDatabase(packageDbMetadata);

                fileSystem.Directory.CreateDirectory(userSettings.CurrentDownloadDirectory);
                var packageCount = packageDbMetadata.Products.Sum(p => p.GetPackages().Count());
                logger.Info($"Writing {packageDbMetadata.Products.Count} selected products with {packageCount} packages to '{path}'.");
                fileSystem.File.WriteAllText(path, json);
                // The length is read back from disk after writing, so it is the size actually
                // stored.
                return fileSystem.FileInfo.New(path).Length;
            }
            catch (Exception ex)
            {
                TelemetryHelper.ReportException(ex);
                logger.Error("Exception occurred when writing offline package database file '" + path +"'", ex);
                return 0;
            }
        }

        private void DeleteLegacyOfflineDatabase()
        {
            var path = PathExtension.JoinPath(OfflineRootFolder, LegacyOfflinePackageDbFilename);
            try
            {
                if (fileSystem.File.Exists(path))
                {
                    // Failures are logged but not rethrown, so WriteOfflineDatabase goes on to
                    // write the new file.
                    fileSystem.DeleteFile(path);
                }
            }
            catch (Exception ex)
            {
                TelemetryHelper.ReportException(ex);
                logger.Error("Exception occurred when deleting legacy offline package database file '" + path + "'", ex);
            }
        }

        private void DeleteLegacyMisadexPackages()
        {
            try
            {
                // The first package of the installer's own product marks the copy to keep. Without
                // an own product or package there is no reference, and nothing is deleted.
                var ownPackagePath = DataModelService.OwnProduct?.AllPackages
                    .FirstOrDefault()
                    ?.GetTargetPath(userSettings.CurrentDownloadDirectory);
                if (string.IsNullOrEmpty(ownPackagePath))
                {
                    return;
                }

                // Only direct subfolders of the download directory are examined, and in each only
                // an installer file at its top level.
                var offlineFolders = fileSystem.Directory.GetDirectories(userSettings.CurrentDownloadDirectory);
                foreach (var offlineFolder in offlineFolders)
                {
                    var msiFile = fileSystem.Directory.GetFiles(offlineFolder, "ZenlelioMicroscopyInstaller.msi", SearchOption.TopDirectoryOnly);
                    foreach (var offlinePath in msiFile)
                    {
                        // An exact string comparison keeps the folder holding the own package
                        // path; any other folder containing the installer file is deleted with all
                        // its contents. With folders A and B both holding it and the own path
                        // inside A, only B is removed.
                        if (offlinePath == ownPackagePath)
                        {
                            continue;
                        }

                        fileSystem.Directory.Delete(offlineFolder, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the scan, leaving folders not yet visited in place.
                TelemetryHelper.ReportException(ex);
                logger.Error("Exception occurred when deleting legacy offline packages of MISADEX", ex);
            }
        }
    }
}
