/*
 * Downloads a package and, when needed, unpacks it, running as a Job whose task list can grow
 * while it runs. If a download mutex file already exists for the target, the job starts with only
 * a verification task; otherwise it starts with the download tasks directly. When the verification
 * task returns false, the download tasks are appended and the base Job continues into them. After
 * completion the package's download verification status is recomputed.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Job
{
    public class DeploymentJob : Job
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly Uri sourceUri;
        private readonly string targetPath;
        private readonly long fileSize;
        private readonly string md5Hash;
        private readonly string purpose;

        /// <summary>
        /// Guards against building the download tasks twice; it is set when they are created in the
        /// constructor or appended after verification.
        /// </summary>
        private bool downloadTasksCreated;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentJob"/> class.
        /// </summary>
        /// <param name="downloadDirectory">The base download directory.</param>
        /// <param name="package">The package to download.</param>
        /// <param name="purpose">The purpose for which the file should be download.</param>
        public DeploymentJob(string downloadDirectory, PackageDataModel package, string purpose)
            : base($"Deployment Job ({package.Id} {package.Version})", downloadDirectory, package)
        {
            var modularJobTasks = new List<TaskBase>();

            this.sourceUri = package.DownloadData.EffectiveUri;
            this.targetPath = package.GetTargetPath(downloadDirectory);
            this.fileSize = package.PackageMetadata.FileSize;
            this.md5Hash = package.PackageMetadata.MD5Hash;
            this.purpose = purpose;

            logger.Info($"Initializing job '{this.Description}'...");

            // The mutex path is the target with its extension swapped, e.g. C:\dl\pkg.zip becomes
            // C:\dl\pkg.downloadMutex.
            if (DownloadHelper.IsDownloaded(this.FileSystem.Path.ChangeExtension(this.targetPath, ".downloadMutex")))
            {
                var verificationTask = this.TaskFactory.CreateDeploymentVerificationTask(this.targetPath);
                modularJobTasks.Add(verificationTask);

                this.downloadTasksCreated = false;
            }
            else
            {
                modularJobTasks.AddRange(this.CreateDownloadTasks());
                this.downloadTasksCreated = true;
            }

            this.Initialize(modularJobTasks);
        }

        public override Result CheckSuccessCriteria()
        {
            if (DataModelHelper.IsDownloaded(this.Package, this.DownloadDirectory))
            {
                return new Result(true);
            }

            return new Result(false, StringResources.PackageNotDownloaded);
        }

        protected override void OnTaskCompleted(TaskResult result)
        {
            base.OnTaskCompleted(result);

            if (result.Result.Success)
            {
                // Only a successful task returning the bool false triggers the download; any other
                // result, including true or a non-bool value, leaves the queue as is.
                if (!this.downloadTasksCreated && result.Result.Result is bool alreadyDownloaded && !alreadyDownloaded)
                {
                    var downloadTasks = this.CreateDownloadTasks();
                    this.downloadTasksCreated = true;

                    foreach (var task in downloadTasks)
                    {
                        this.EnqueueTask(task);
                    }
                }
             }
        }

        protected override void OnJobCompleted(JobResult result)
        {
            base.OnJobCompleted(result);
            // Called for both success and failure, so the package's verification status is
            // refreshed after every run.
            this.Package.CalculateDownloadVerificationStatus();
        }

        private List<TaskBase> CreateDownloadTasks()
        {
            List<TaskBase> ret = new List<TaskBase>();
            var downloadTask = this.TaskFactory.CreateDeploymentTask(this.sourceUri, this.targetPath, this.fileSize, this.md5Hash, this.purpose);
            ret.Add(downloadTask);

            // Unzip only zip packages and only outside offline mode; the mutex task receives the
            // inverse flag and sits after the download, so any unzip task runs last.
            var unzip = this.Package.IsZipFile && !this.UserSettings.OfflineMode;
            var createMutexTask = this.TaskFactory.CreateMutexTask(this.Description, this.targetPath, !unzip);
            ret.Add(createMutexTask);

            if (unzip)
            {
                var unzipTask = this.TaskFactory.CreateUnzipTask(this.targetPath);
                ret.Add(unzipTask);
            }

            return ret;
        }
    }
}
