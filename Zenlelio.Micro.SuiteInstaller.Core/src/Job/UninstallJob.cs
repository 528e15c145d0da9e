/*
 * Builds an uninstall job from a package: an optional process-termination task followed by a
 * Remove execution task, which the base Job runs in order. When the job ends, CheckSuccessCriteria
 * compares the package's installed state with the task results and appends the content of the
 * uninstall error file to any failure message. A successful result also clears the package's
 * stored install parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Job
{
    /// <summary>
    /// Job that stops detected running applications and then runs the package's uninstall action.
    /// </summary>
    public class UninstallJob : Job
    {
        public UninstallJob(string downloadDirectory, PackageDataModel package)
            : base($"Uninstall Job ({package})", downloadDirectory, package)
        {
            var workingDirectory = GetWorkingDirectory(package.GetStorageDirectory(downloadDirectory), this.Package.UninstallData.WorkingDirectory);

            var modularJobTasks = new List<ITask>();
            // The detections are copied to an array once, so the same set is both checked and
            // passed to the termination task.
            var runningApplications = package.PackageMetadata.RunningApplicationDetections.ToArray();

            // The termination task is added only when detections exist, which places it before the
            // execution task.
            if (runningApplications.Any())
            {
                TaskBase processTerminationTask = this.TaskFactory.CreateProcessTerminationTask(runningApplications);
                modularJobTasks.Add(processTerminationTask);
            }

            // Unlike InstallJob, this uses ActionType.Remove with UninstallData and has no
            // self-update case.
            var executionTask = TaskFactory.CreateExecutionTask(Stage.Execute, ActionType.Remove, workingDirectory, this.Package.UninstallData);
            modularJobTasks.Add(executionTask);
            // Initialize comes last because it copies the task list and subscribes to task events.
            this.Initialize(modularJobTasks);
        }

        /// <summary>
        /// Mirrors InstallJob: success requires the package to report as not installed and every
        /// task to have succeeded.
        /// </summary>
        public override Result CheckSuccessCriteria()
        {
            string uninstallErrorMessageContent = ProgressAndErrorFileManager.GetFileContent(this.Package?.UninstallData?.ErrorMessageFileName, (IFileSystemEx)this.FileSystem);
            var errorMessage = StringResources.PackageStillInstalled + " " + uninstallErrorMessageContent;
            // A null Package or a null IsInstalled falls through to the final failure result.
            if (this.Package?.IsInstalled == true)
            {
                return new Result(false, errorMessage);
            }
            else if (this.Package?.IsInstalled == false && this.IsAllTaskSuccessful)
            {
                return new Result(true);
            }

            return new Result(false, errorMessage);
        }

        protected override void OnJobCompleted(JobResult result)
        {
            base.OnJobCompleted(result);

            if (result.Success)
            {
                // Saved install parameters are removed only after a successful uninstall.
                ServiceLocator.GetInstance<IInstallParameterManager>().RemoveInstallParametersOfUninstalledPackage(Package);
            }
        }
    }
}
