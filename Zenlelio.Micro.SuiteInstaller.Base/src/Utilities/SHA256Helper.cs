/*
 * Computes SHA-256 hashes of one file or of all files under a directory by hashing each
 * non-ignored file separately, concatenating the 32-byte digests in listing order and hashing that
 * sequence once more. A single file therefore yields the hash of its digest, not the plain file
 * digest, and an empty directory yields the hash of empty input. Results are lowercase hex pairs
 * joined by hyphens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities
{
    /// <summary>
    /// utility functions to genererate sha256 hash code
    /// </summary>
    public static class SHA256Helper
    {      

        public static string GetDirectoryHash(IFileSystemEx fileSystem, string directoryPath, string[] ignoredFileNamePatterns, CancellationToken? cancellationToken)
        {
            var files = fileSystem.Directory.GetFiles(directoryPath, "*", SearchOption.AllDirectories);
            return GetHashForFiles(fileSystem, files, ignoredFileNamePatterns, cancellationToken ?? CancellationToken.None);
        }

        public static string GetFileHash(IFileSystemEx fileSystem, string filePath)
        {
            return GetHashForFiles(fileSystem, [filePath], null, CancellationToken.None);
        }
        public static string CreateHashString(byte[] hashBytes) => hashBytes != null ? BitConverter.ToString(hashBytes).ToLower() : null;

        private static string GetHashForFiles(IFileSystemEx fileSystem, string[] filePaths, string[] ignoredFileNamePatterns, CancellationToken cancellationToken)
        {
            using var sha256 = SHA256.Create();
            List<byte> hashList = new List<byte>();
            foreach (var filePath in filePaths)
            {
                // Cancellation is checked only between files, so a large file in progress is
                // hashed to the end.
                cancellationToken.ThrowIfCancellationRequested();
                if (!IsFileIgnored(fileSystem, filePath, ignoredFileNamePatterns))
                {
                    var fileHash = ComputeFileHash(fileSystem, sha256, filePath);
                    hashList.AddRange(fileHash);
                }
            }

            return CreateHashString(sha256.ComputeHash([.. hashList]));
        }

        /// <summary>
        /// One SHA256 instance is reused; each ComputeHash call starts a fresh digest.
        /// </summary>
        private static byte[] ComputeFileHash(IFileSystemEx fileSystem, SHA256 sha256, string filePath)
        {
            using var stream = fileSystem.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // The buffer matches the file size up to 4 MiB and is at least 1 so an empty file
            // still gets a valid size; a 10,000-byte file gets a 10,000-byte buffer, a 100 MB file
            // 4,194,304.
            long bufferSize = Math.Max(1, Math.Min(stream.Length, 4 * 1024 * 1024));
            using var bufferedStream = new BufferedStream(stream, (int)bufferSize);
            return sha256.ComputeHash(bufferedStream);
        }       

        private static bool IsFileIgnored(IFileSystemEx fileSystem, string filePath, string[] ignoredFileNamePatterns)
        {
            if (ignoredFileNamePatterns == null || filePath == null)
                return false;

            var fileName = fileSystem.Path.GetFileName(filePath);
            foreach (var pattern in ignoredFileNamePatterns)
            {
                // pattern string must be escaped properly. Complicated patterns with square-brackets will otherwise fail.
                var ignorePattern = Regex.Escape(pattern).Replace(@"\*", ".*");
                // Patterns are anchored and case-insensitive and test the file name only, with *
                // as the sole wildcard.
                var regex = new Regex("^" + ignorePattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (regex.IsMatch(fileName))
                    return true;
            }
            return false;
        }
    }
}
