using log4net;
using System;
using System.Diagnostics;
using System.IO.Abstractions;
using System.Threading;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Base
{
    public class FileSystemEx : FileSystem, IFileSystemEx
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(FileSystemEx));

        /// <summary>
        /// Only the text before the first space, '+' or '-' is parsed as a version, e.g.
        /// "1.2.3-beta+abc" gives 1.2.3. VersionInfo uses the same delimiters.
        /// </summary>
        public static char[] versionDelimiters = [' ', '+', '-'];

        public IFileVersionInfo GetFileVersion(string filePath)
        {
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(filePath);
            // The file must carry both a file and a product version that parse as a Version after
            // trimming. Otherwise this throws.
            var fileVersion = new Version(fileVersionInfo?.FileVersion?.Split(versionDelimiters, StringSplitOptions.RemoveEmptyEntries)[0]);
            var productVersion = new Version(fileVersionInfo?.ProductVersion?.Split(versionDelimiters, StringSplitOptions.RemoveEmptyEntries)[0]);
            return new VersionInfo(fileVersion, productVersion);
        }

        /// <summary>
        /// Failures are logged as warnings and swallowed, so the caller cannot tell whether the
        /// file is gone.
        /// </summary>
        public void DeleteFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch (Exception e)
            {
                logger.Warn($"Exception in DefeDeleteFile '{filePath}'", e);
            }
        }

        /// <summary>
        /// Creates an hash from a directory
        /// </summary>
        /// <param name="directoryPath">The directory</param>
        /// <param name="ignoredFileNamePatterns">The files to ignore</param>
        /// <param name="cancellationToken">An optional cancellation token which provides the ability to interrupt hash code computation.</param>
        /// <returns>The hashcode</returns>
        public string GetDirectoryHash(string directoryPath, string[] ignoredFileNamePatterns, CancellationToken? cancellationToken = null)
        {
            // Uses SHA-256 and ignores files whose names match any pattern.
            return SHA256Helper.GetDirectoryHash(this, directoryPath, ignoredFileNamePatterns, cancellationToken);
        }

        public string GetMD5Hash(string filePath)
        {
            return MD5Helper.GetFileHash(this, filePath);
        }

        public string GetSHA256Hash(string filePath)
        {
            return SHA256Helper.GetFileHash(this, filePath);
        }

        /// <summary>
        /// Gets the get application  data base directory.
        /// </summary>
        /// <returns>Application data directory directory.</returns>
        public string GetBaseDirectory()
        {
            // Returns the directory the running application was loaded from.
            return AppContext.BaseDirectory;
        }
    }
}
