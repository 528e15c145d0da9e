/*
 * Computes lowercase, hyphen-separated hex MD5 digests of a string, one file or every file under a
 * directory. File hashes feed all non-ignored files, in the order the listing returns them, into
 * one running MD5, so the result depends on file contents and their order but not on their names.
 * Ignore patterns compare file names only, case-insensitively, with * as the sole wildcard.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities
{
    /// <summary>
    /// utility functions to generate md5 hash code
    /// </summary>
    public static class MD5Helper
    {
        /// <summary>
        /// Create md5 hash code from url strinhg
        /// </summary>
        /// <param name="url">The url</param>
        /// <returns>Returns the md5 as hex string</returns>
        public static string GetUrlHash(this string url)
        {
            using var md5 = MD5.Create();
            var buffer = Encoding.Default.GetBytes(url);
            var result = md5.ComputeHash(buffer);
            return CreateHashString(result);
        }

        public static string GetDirectoryHash(this IFileSystem fileSystem, string directoryPath, string[] ignoredFileNamePatterns)
        {
            // A null file system gives an empty file list, so no file is opened and the result is
            // the MD5 of empty input.
            var files = fileSystem?.Directory.GetFiles(directoryPath, "*", SearchOption.AllDirectories) ?? Array.Empty<string>();
            return GetHashForFiles(fileSystem, files, ignoredFileNamePatterns);
        }

        public static string GetFileHash(IFileSystem fileSystem, string filePath)
        {
            return GetHashForFiles(fileSystem, [filePath], null);
        }

        /// <summary>
        /// BitConverter yields pairs like 0A-FF, lowered here to 0a-ff; null input gives null.
        /// </summary>
        public static string CreateHashString(this byte[] hashBytes) => hashBytes != null ? BitConverter.ToString(hashBytes).ToLower() : null;

        private static string GetHashForFiles(IFileSystem fileSystem, string[] filePaths, string[] ignoredFileNamePatterns)
        {
            using var md5 = MD5.Create();
            foreach (var filePath in filePaths)
            {
                if (!IsFileIgnored(fileSystem, filePath, ignoredFileNamePatterns))
                {
                    using var stream = fileSystem.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    int bufferSize = 4096;
                    int readBytes;
                    var buffer = new byte[bufferSize];

                    // The loop ends after a read returns zero bytes, which adds nothing to the
                    // digest; TransformFinalBlock with an empty array then completes it.
                    do
                    {
                        readBytes = stream.Read(buffer, 0, bufferSize);
                        md5.TransformBlock(buffer, 0, readBytes, buffer, 0);
                    } while (readBytes > 0);
                }
            }
            md5.TransformFinalBlock([], 0, 0);
            return CreateHashString(md5.Hash);
        }

        private static bool IsFileIgnored(IFileSystem fileSystem, string filePath, string[] ignoredFileNamePatterns)
        {
            if (ignoredFileNamePatterns == null || filePath == null)
                return false;

            var fileName = fileSystem.Path.GetFileName(filePath);
            foreach (var pattern in ignoredFileNamePatterns)
            {
                // pattern string must be escaped properly. Complicated patterns with square-brackets will otherwise fail.
                var ignorePattern = Regex.Escape(pattern).Replace(@"\*", ".*");
                // Escaping makes every character literal, then escaped asterisks become .*; for
                // example *.log becomes ^.*\.log$ and matches Setup.LOG but not Setup.log.bak.
                var regex = new Regex("^" + ignorePattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (regex.IsMatch(fileName))
                    return true;
            }
            return false;
        }
    }
}
