/*
 * Checks whether a download folder is complete and works out free disk space. A download is marked
 * by a mutex file whose second line holds the expected hash of its folder. IsDownloadValid
 * recomputes that hash, skipping mutex and shell metadata files, and can cache the result per
 * folder in a process-wide dictionary. ClearDirectoryHashCache must be called once folder contents
 * change, or cached checks return stale answers. The file system comes from the service locator on
 * each access.
 */
using System.Collections.Concurrent;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities
{
    internal static class DownloadHelper
    {
        private static IFileSystemEx FileSystem => ServiceLocator.GetInstance<IFileSystemEx>();
        /// <summary>
        /// Maps folder path to last computed hash. It is shared across threads and only written
        /// when useCache is true.
        /// </summary>
        private static ConcurrentDictionary<string, string> DirectoryHashCache { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// An empty or whitespace-only mutex file counts as valid. A non-blank file with a single
        /// line counts as invalid. Otherwise line two is compared with the current folder hash.
        /// Without useCache the hash is always recomputed and the cache is neither read nor
        /// written.
        /// </summary>
        public static bool IsDownloadValid(string mutexFilePath, bool useCache = false, CancellationToken? cancellationToken = null)
        {
            string[] lines = FileSystem?.File.ReadAllLines(mutexFilePath);
            if (lines == null || !lines.Where(line => !string.IsNullOrWhiteSpace(line)).Any())
            {
                return true;
            }

            if (lines.Length < 2)
            {
                return false;
            }

            string hashFromMutexFile = lines[1];

            string mutexDirectory = FileSystem.Path.GetDirectoryName(mutexFilePath);
            if (mutexDirectory == null)
            {
                return false;
            }

            string currentDownloadHash;
            if (!useCache || !DirectoryHashCache.TryGetValue(mutexDirectory, out currentDownloadHash))
            {
                // The excluded patterns keep the mutex file itself and Windows shell metadata from
                // changing the hash.
                currentDownloadHash = FileSystem.GetDirectoryHash(mutexDirectory, new[] { "*.downloadMutex", "Thumbs.db", "desktop.ini" }, cancellationToken);
            }
            if (useCache)
            {
                DirectoryHashCache[mutexDirectory] = currentDownloadHash;
            }

            return hashFromMutexFile == currentDownloadHash;
        }
        public static void ClearDirectoryHashCache()
        {
            DirectoryHashCache.Clear();
        }
        /// <summary>
        /// This only tests that the mutex file exists. IsDownloadValid checks the contents.
        /// </summary>
        public static bool IsDownloaded(string mutexFilePath)
        {
            return FileSystem?.File.Exists(mutexFilePath) ?? false;
        }

        /// <summary>
        /// Returns 0 for any path whose root doesn't start with a letter, for example a UNC root
        /// such as \\server\share. Drive errors propagate to the caller.
        /// </summary>
        public static long GetFreeDiskSpace(string path)
        {
            string driveName = FileSystem?.Path.GetPathRoot(path);
            if (!driveName.IsNullOrEmpty() && char.IsLetter(driveName, 0))
            {
                IDriveInfo drive = FileSystem.DriveInfo.New(driveName);

                return drive.AvailableFreeSpace;
            }

            return 0L;
        }

        /// <summary>
        /// Unlike GetFreeDiskSpace, this also requires the drive to be ready and swallows every
        /// exception, returning false with availableFreeSpace left at 0.
        /// </summary>
        public static bool TryGetFreeDiskSpace(string path, out long availableFreeSpace)
        {
            availableFreeSpace = 0L;

            try
            {
                string driveName = FileSystem?.Path.GetPathRoot(path);

                if (!driveName.IsNullOrEmpty() && char.IsLetter(driveName, 0))
                {
                    IDriveInfo drive = FileSystem.DriveInfo.New(driveName);
                    if (drive.IsReady)
                    {
                        availableFreeSpace = drive.AvailableFreeSpace;

                        return true;
                    }
                }
            }
            catch { }

            return false;
        }
    }
}
