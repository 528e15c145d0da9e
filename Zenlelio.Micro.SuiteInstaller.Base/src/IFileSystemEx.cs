/*
 * Extends the System.IO.Abstractions file system with file version lookup, single-file deletion,
 * MD5 and SHA-256 file hashes, a hash over a directory that skips names matching given patterns,
 * and the base directory. Version data comes back through IFileVersionInfo, which exposes file and
 * product versions as Version objects.
 */
using System.IO.Abstractions;
using System.Security.Cryptography;
using log4net;

namespace Zenlelio.Micro.SuiteInstaller.Base
{
    public interface IFileSystemEx : IFileSystem
    {
        IFileVersionInfo GetFileVersion(string filePath);
        void DeleteFile(string filePath);
        string GetDirectoryHash(string directoryPath, string[] ignoredFileNamePatterns, CancellationToken? cancellationToken = null);
        string GetMD5Hash(string filePath);
        string GetSHA256Hash(string filePath);
        string GetBaseDirectory();
    }

    public interface IFileVersionInfo
    {
        Version FileVersion { get; }
        Version ProductVersion { get; }
    }
}
