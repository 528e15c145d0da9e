/*
 * Tracks download and deletion jobs for packages and answers whether a package is downloaded,
 * valid, in progress or needs downloading. Jobs started through InvokeProvision or InvokeDeletion
 * are stored in activeJobs under their id before they run. They are removed when the event bus
 * reports their completion, and IsDownloading reads that shared dictionary. Download state on disk
 * is judged from a .downloadMutex file next to the package's target path.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Job;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class PackagePreparationService : IPackagePreparationService
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();
        /// <summary>
        /// Held in a ConcurrentDictionary, so adds in the Invoke methods, reads in IsDownloading
        /// and removals in OnJobCompletion need no extra locking.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Job.Job> activeJobs;
        private readonly IFileSystemEx fileSystem;

        public PackagePreparationService(IFileSystemEx fileSystem, IUserSettings userSettings)
        {
            this.fileSystem = fileSystem;
            UserSettings = userSettings;
            activeJobs = new ConcurrentDictionary<Guid, Job.Job>();

            // The event bus must already be registered with the ServiceLocator when this service
            // is built. The filter passes only completions of jobs this instance tracks.
            ServiceLocator
                .GetInstance<IEventBus>()
                .GetEvent<JobCompletionEvent>()
                .Subscribe(OnJobCompletion, e => activeJobs.ContainsKey(e.Job.Id));
        }

        private IUserSettings UserSettings { get; }

        /// <summary>
        /// A package being downloaded never counts as required, and a missing download always does.
        /// An existing download is required again only when verifyDownload is set and the package's
        /// own IsDownloadValid property is false; the method of that name here is not used.
        /// </summary>
        public bool DownloadRequired(PackageDataModel package, bool verifyDownload = true, string downloadDirectory = null)
        {
            if (IsDownloading(package))
            {
                return false;
            }

            if (!IsDownloaded(package, downloadDirectory))
            {
                return true;
            }

            return verifyDownload && !package.IsDownloadValid;
        }

        public bool IsDownloadValid(PackageDataModel package, string downloadDirectory = null, bool useCache = false,
            CancellationToken? cancellationToken = null)
        {
            downloadDirectory ??= UserSettings.CurrentDownloadDirectory;

            var localPackagePath = package.GetTargetPath(downloadDirectory);
            // For a target path ending in Pkg.msi, the marker is Pkg.downloadMutex in the same
            // folder.
            var downloadMutexPath = fileSystem.Path.ChangeExtension(localPackagePath, ".downloadMutex");

            return DownloadHelper.IsDownloadValid(downloadMutexPath, useCache, cancellationToken);
        }

        public bool IsDownloadValid(string mutexFilePath, bool useCache = false, CancellationToken? cancellationToken = null)
        {
            return DownloadHelper.IsDownloadValid(mutexFilePath, useCache, cancellationToken);
        }

        public bool IsDownloaded(PackageDataModel package, string downloadDirectory = null)
        {
            downloadDirectory ??= UserSettings.CurrentDownloadDirectory;

            var localPackagePath = package.GetTargetPath(downloadDirectory);
            var downloadMutexPath = fileSystem.Path.ChangeExtension(localPackagePath, ".downloadMutex");

            return DownloadHelper.IsDownloaded(downloadMutexPath);
        }

        public bool IsDownloading(PackageDataModel package)
        {
            // Matches by download data rather than by instance, so another PackageDataModel with
            // equal download data also counts as downloading.
            return activeJobs.Values.Any(j => j.Package.DownloadData.IsEqual(package.DownloadData));
        }

        public Guid InvokeProvision(string downloadDirectory, PackageDataModel package, string purpose)
        {
            var deploymentJob = new DeploymentJob(downloadDirectory, package, purpose);
            // Registered before Invoke so that a completion raised during Invoke already passes
            // the subscription filter and gets removed.
            activeJobs[deploymentJob.Id] = deploymentJob;

            logger.Info("Invoking Job '" + deploymentJob.Description + "'...");
            deploymentJob.Invoke();

            return deploymentJob.Id;
        }

        public Guid InvokeDeletion(string downloadDirectory, PackageDataModel package)
        {
            var deleteJob = new DeleteJob(downloadDirectory, package);
            activeJobs[deleteJob.Id] = deleteJob;

            logger.Info("Invoking Job '" + deleteJob.Description + "'...");
            deleteJob.Invoke();

            return deleteJob.Id;
        }

        private void OnJobCompletion(JobResult jobResult)
        {
            var job = jobResult.Job;

            logger.Info(
                $"Job ({job.Package.Id} {job.Package.Version}) reported completion (Result: {jobResult})");
            // TryRemove tolerates a job that is already gone.
            activeJobs.TryRemove(job.Id, out _);
        }
    }
}
