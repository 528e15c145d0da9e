/*
 * Removes a downloaded package: the job runs a single delete task on the package's storage
 * directory, then judges success by whether the package still counts as downloaded.
 */
using System.Collections.Generic;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Job
{
    public class DeleteJob : Job
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();
        public DeleteJob(string downloadDirectory, PackageDataModel package)
            : base($"Delete Job ({package.Id} {package.Version})", downloadDirectory, package)
        {
            var storageDirectory = package.GetStorageDirectory(downloadDirectory);

            var modularJobTasks = new List<TaskBase>();
            logger.Info($"Initializing job '{this.Description}'...");

            var deleteTask = this.TaskFactory.CreateDeleteTask(storageDirectory);
            modularJobTasks.Add(deleteTask);
            this.Initialize(modularJobTasks);
        }

        public override Result CheckSuccessCriteria()
        {
            // This is the inverse of the deployment check: a package that still counts as
            // downloaded after the delete task means the job failed with the NotDeleted message.
            if (DataModelHelper.IsDownloaded(this.Package, this.DownloadDirectory))
            {
                return new Result(false, StringResources.NotDeleted);
            }

            return new Result(true);
        }
    }
}
