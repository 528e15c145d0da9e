/*
 * Installs one package by running an optional process termination task followed by either a
 * self-update task or a regular execution task in a working directory derived from the package's
 * storage location. Success requires the package to report as installed and every task to have
 * succeeded; on success the package's install parameters are saved through the install parameter
 * manager.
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
    public class InstallJob : Job
    {
        public InstallJob(string downloadDirectory, PackageDataModel package)
            : base($"Install Job ({package})", downloadDirectory, package)
        {
            var packageMetadata = package.PackageMetadata;
            var workingDirectory = GetWorkingDirectory(package.GetStorageDirectory(downloadDirectory), packageMetadata.InstallData.WorkingDirectory);

            var modularJobTasks = new List<ITask>();

            // The termination task is added only when the package lists running-application
            // detections, and it always precedes the execution task.
            if (packageMetadata.RunningApplicationDetections.ToArray().Any())
            {
                TaskBase processTerminationTask = this.TaskFactory.CreateProcessTerminationTask(packageMetadata.RunningApplicationDetections.ToArray());
                modularJobTasks.Add(processTerminationTask);
            }

            // Only the package with this exact Id gets the self-update task; every other package
            // runs its InstallData with the Add action at the Execute stage.
            var executionTask = Package.Id == "Microscopy.Installer"
                        ? TaskFactory.CreateSelfUpdateTask(workingDirectory, Package)
                        : TaskFactory.CreateExecutionTask(Stage.Execute, ActionType.Add, workingDirectory, Package.InstallData);

            modularJobTasks.Add(executionTask);
            this.Initialize(modularJobTasks);
        }

        public override Result CheckSuccessCriteria()
        {
            // The error file's content is read up front and appended to every failure message this
            // method returns.
            string installErrorMessageContent = ProgressAndErrorFileManager.GetFileContent(this.Package?.InstallData?.ErrorMessageFileName, (IFileSystemEx)this.FileSystem);
            var errorMessage = StringResources.PackageNotInstalled + " " + installErrorMessageContent;
            if (this.Package?.IsInstalled == false)
            {
                return new Result(false, errorMessage);
            }
            else if (this.Package?.IsInstalled == true && this.IsAllTaskSuccessful)
            {
                return new Result(true);
            }

            // A null package, or an installed package with any failed task, falls through to this
            // failure result.
            return new Result(false, errorMessage);
        }

        protected override void OnJobCompleted(JobResult result)
        {
            base.OnJobCompleted(result);
            if (result.Success)
            {
                // save install parameters to user settings file
                ServiceLocator.GetInstance<IInstallParameterManager>().SaveInstallParametersOfInstalledPackage(Package);
            }
        }
    }
}
