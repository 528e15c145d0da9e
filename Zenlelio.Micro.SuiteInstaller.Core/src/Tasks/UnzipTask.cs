using System;
using System.IO;
using System.IO.Abstractions;
using System.IO.Compression;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks
{
    /// <summary>
    /// Simple task that unzips a file.
    /// </summary>
    public class UnzipTask : TaskBase
    {
        #region Fields

        /// <summary>
        /// Logger instance for this class.
        /// </summary>
        private static readonly ILog logger = LoggerFactory.GetLogger();

        /// <summary>
        /// The file system wrapper.
        /// </summary>
        private readonly IFileSystemEx fileSystem;

        /// <summary>
        /// The unzip folder.
        /// </summary>
        private readonly string unzipFolder;

        /// <summary>
        /// Name od the zip file.
        /// </summary>
        private readonly string zipFileName;

        /// <summary>
        /// Path of the zip file.
        /// </summary>
        private readonly string zipFilePath;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UnzipTask" /> class.
        /// </summary>
        /// <param name="zipFile">The zip file.</param>
        public UnzipTask(string zipFile)
            : base($"Unzip of '{Path.GetFileName(zipFile)}'")
        {
            fileSystem = ServiceLocator.GetInstance<IFileSystemEx>();
            zipFilePath = zipFile;
            zipFileName = fileSystem.Path.GetFileName(zipFilePath);
            // The archive's own folder is the unzip target, so its contents share the folder with
            // the archive and its marker file.
            unzipFolder = fileSystem.Path.GetDirectoryName(zipFilePath);
        }

        #endregion

        #region Properties

        /// <summary>
        /// This tasks weight in relation to other tasks of this action.
        /// </summary>
        public override double Weight => 0.1;

        #endregion

        #region Private Methods

        /// <summary>
        /// Executes the Unzip.
        /// </summary>
        protected override void Execute()
        {
            try
            {
                // Old unpacked files are removed first so leftovers from an earlier archive cannot
                // survive and end up in the folder hash computed afterwards.
                DeleteUnzipFolderContent();

                // Unzip zip file
                int uncompressedFileCount;
                using (Stream zipToRead = fileSystem.FileStream.New(zipFilePath, FileMode.Open))
                {
                    using (var zipArchive = new ZipArchive(zipToRead))
                    {
                        // The entry count includes directory entries, so progress runs from 1 to
                        // this total even when some entries create no file.
                        uncompressedFileCount = zipArchive.Entries.Count;
                        int fileCount = 0;
                        // The trailing separator makes the prefix check match only paths inside
                        // the folder itself, so a sibling folder whose name merely starts with the
                        // same text does not pass.
                        string unzipRoot = fileSystem.Path.GetFullPath(unzipFolder + "\\");

                        foreach (ZipArchiveEntry entry in zipArchive.Entries)
                        {
                            string extractPath = fileSystem.Path.GetFullPath(unzipFolder + "\\" + entry.FullName);
                            // Entry names containing ".." or rooted paths resolve outside the
                            // unzip folder. One such entry aborts the whole extraction through the
                            // catch block rather than being skipped.
                            if (!extractPath.StartsWith(unzipRoot, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new InvalidDataException($"Zip entry '{entry.FullName}' is outside of the unzip folder.");
                            }

                            fileSystem.Directory.CreateDirectory(fileSystem.Path.GetDirectoryName(extractPath));

                            // Entries whose name ends in a separator are directory entries. They
                            // yield an empty file name, so only their directory is created and no
                            // file is written.
                            if (!string.IsNullOrEmpty(fileSystem.Path.GetFileName(extractPath)))
                            {
                                using (Stream writer = fileSystem.FileStream.New(extractPath, FileMode.OpenOrCreate))
                                {
                                    entry.Open().CopyTo(writer);
                                }
                            }

                            fileCount++;
                            // Progress is reported once per entry, after it has been written.
                            ReportProgress(
                                StringResources.UnzipDescription,
                                zipFileName,
                                fileCount,
                                uncompressedFileCount);
                        }
                    }

                    fileSystem.DeleteFile(zipFilePath);
                }

                // calculate hash over complete folder without downloadMutex files
                string hash = fileSystem.GetDirectoryHash(
                    fileSystem.Path.GetDirectoryName(zipFilePath),
                    new string[] { "*.downloadMutex", "Thumbs.db", "desktop.ini" });

                // replace '.zip' in path with '.downloadMutex' and save hash into the downloadMutex files
                string downloadPath = fileSystem.Path.ChangeExtension(zipFilePath, "downloadMutex");

                // append hash to file -> adding a new line
                fileSystem.File.AppendAllText(downloadPath, Environment.NewLine + hash);
                string logMessage = $"Unzipped '{zipFileName}' successfully ({uncompressedFileCount} Files).";
                logger.Info(logMessage);
                ReportSuccess(logMessage);
            }
            catch (Exception ex)
            {
                string downloadMutexFile = fileSystem.Path.ChangeExtension(zipFilePath, "downloadMutex");
                fileSystem.DeleteFile(downloadMutexFile);

                // Every failure, including a rejected entry path, is reported as a task failure
                // instead of being rethrown.
                TelemetryHelper.ReportException(ex);
                logger.Error("Exception occurred when invoking unzip task", ex);
                string message = $"Unzipping of '{zipFileName}' failed (Exception occurred)!";
                ReportFailure(message);
            }
        }

        /// <summary>
        /// Deletes all unpacked zip archive content of the folder
        /// except the zip archive itself and all downloadMutex files
        /// </summary>
        private void DeleteUnzipFolderContent()
        {
            IDirectoryInfo directory = fileSystem.DirectoryInfo.New(unzipFolder);
            foreach (IFileInfo fileInfo in directory.GetFiles())
            {
                // The archive being unpacked and every downloadMutex marker are kept. Name
                // matching is exact for the archive but case-insensitive for the marker suffix.
                if (fileInfo.Name == zipFileName || fileInfo.Name.EndsWith("downloadMutex", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                fileSystem.DeleteFile(fileInfo.FullName);
            }

            foreach (IDirectoryInfo directoryInfo in directory.GetDirectories())
            {
                // Subfolders can only come from earlier unpacking, so they are removed with all
                // their content.
                directoryInfo.Delete(recursive: true);
            }
        }

        #endregion
    }
}
