/*
 * Declares the checks and jobs that prepare package files: whether a download exists, is valid or
 * is in progress, and whether one is required. Provision and deletion are started with a directory
 * and a package, and each returns a Guid.
 */
using System;
using System.Threading;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources.Constants;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IPackagePreparationService
    {
        /// <summary>
        /// downloadDirectory, useCache and cancellationToken are optional; the token is a nullable
        /// CancellationToken, so null means none was passed.
        /// </summary>
        bool IsDownloadValid(PackageDataModel package, string downloadDirectory = null, bool useCache = false, CancellationToken? cancellationToken = null);
        
        /// <summary>
        /// This overload validates by a mutex file path instead of by a package.
        /// </summary>
        bool IsDownloadValid(string mutexFilePath, bool useCache = false, CancellationToken? cancellationToken = null);

        bool IsDownloaded(PackageDataModel package, string downloadDirectory = null);

        /// <summary>
        /// verifyDownload defaults to true and downloadDirectory to null.
        /// </summary>
        bool DownloadRequired(PackageDataModel package, bool verifyDownload = true, string downloadDirectory = null);

        bool IsDownloading(PackageDataModel package);

        Guid InvokeProvision(string downloadDirectory, PackageDataModel package, string purpose);

        Guid InvokeDeletion(string downloadDirectory, PackageDataModel package);
    }
}
