/*
 * Manages the download directory through the IFileSystemEx abstraction: it measures its size,
 * clears it, and purges packages prepared during a previous run. Each operation catches every
 * exception, logs it and reports it to telemetry instead of throwing. Purging maps the recorded
 * package ids and versions back to provider packages through IDataModelService to find their
 * storage folders.
 */
using System.IO.Abstractions;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class DownloadCacheService : IDownloadCacheService
    {
        private readonly IDataModelService dataModelService;
        private readonly IFileSystemEx fileSystem;
        private readonly IUserSettings userSettings;
        private static readonly ILog logger = LoggerFactory.GetLogger();

        public DownloadCacheService(IFileSystemEx fileSystem, IDataModelService dataModelService, IUserSettings userSettings)
        {
            this.fileSystem = fileSystem;
            this.dataModelService = dataModelService;
            this.userSettings = userSettings;
        }

        public async Task<long> GetDownloadCacheSize()
        {
            try
            {
                // A missing directory or any failure yields 0, the same value as an empty cache.
                IDirectoryInfo dir = fileSystem.DirectoryInfo.New(userSettings.DownloadDirectory);
                if (dir.Exists)
                {
                    // The recursive enumeration and the sum of file lengths run on the thread
                    // pool. For example, files of 100 and 250 bytes in nested folders give 350.
                    long size = await Task.Run(() => dir.EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length));

                    return size;
                }
            }
            catch (Exception x)
            {
                logger.Error("Exception in GetDownloadCacheSize", x);
                TelemetryHelper.ReportException(x);
            }

            return 0;
        }

        public void ClearDownloadCache()
        {
            try
            {
                IDirectoryInfo directory = fileSystem.DirectoryInfo.New(userSettings.DownloadDirectory);

                // Only subdirectories are deleted, each recursively; files sitting directly in the
                // download directory stay.
                foreach (IDirectoryInfo productDir in directory.EnumerateDirectories())
                {
                    productDir.Delete(true);
                }
            }
            catch (Exception x)
            {
                logger.Error("Exception in ClearDownloadCache", x);
                TelemetryHelper.ReportException(x);
            }
        }

        public void PurgeOldDownloads(ApplicationStateDataModel lastApplicationState)
        {
            try
            {
                // The directory recorded with the last state is used when set; otherwise the
                // current download directory from the user settings is used.
                string downloadDir = lastApplicationState.DownloadDirectory.IsNullOrEmpty() ? userSettings.CurrentDownloadDirectory : lastApplicationState.DownloadDirectory;

                // Find all packages that were prepared; get their corresponding data model to get the storage location
                foreach (ProgressItemModel preparedPackage in lastApplicationState.ProgressItems.Where(a => a.Stage == Stage.PrepareFiles))
                {
                    // Packages that the current provider no longer lists return null and are
                    // skipped, so their folders are not deleted.
                    PackageDataModel package = dataModelService.FindProviderPackage(preparedPackage.PackageId, preparedPackage.PackageVersion);

                    if (package != null)
                    {
                        string storageLocation = package.GetStorageDirectory(downloadDir);
                        if (!storageLocation.IsNullOrEmpty())
                        {
                            IDirectoryInfo dir = fileSystem.DirectoryInfo.New(storageLocation);
                            if (dir.Exists)
                            {
                                // The try covers the whole loop, so one failed delete stops the
                                // purge for all remaining packages.
                                dir.Delete(true);
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                logger.Error("Exception in PurgeOldDownloads", x);
                TelemetryHelper.ReportException(x);
            }
        }
    }
}
