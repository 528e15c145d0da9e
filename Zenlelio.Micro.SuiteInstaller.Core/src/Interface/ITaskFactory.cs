/*
 * Builds the TaskBase steps of a job: unzip, mutex, deployment verification, deployment from a
 * URI, execution for a Stage and ActionType, self-update, process termination and delete.
 * ExecutionDataModel is aliased to the Core data-model type, so the name resolves there regardless
 * of the other open namespaces.
 */
using System;

using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using ExecutionDataModel = Zenlelio.Micro.SuiteInstaller.Core.DataModels.ExecutionDataModel;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface ITaskFactory
    {
        TaskBase CreateUnzipTask(string targetPath);

        TaskBase CreateMutexTask(string description, string targetPath, bool writeHash);

        TaskBase CreateDeploymentVerificationTask(string targetPath);

        /// <summary>
        /// Takes the same source URI, size, MD5 hash and purpose as
        /// IDownloadService.EnqueueDownload, with the target given as a path.
        /// </summary>
        TaskBase CreateDeploymentTask(Uri sourceUri, string targetPath, long fileSize, string md5Hash, string downloadPurpose);

        TaskBase CreateExecutionTask(Stage stage, ActionType actionType, string workingDirectory, ExecutionDataModel executionData);

        TaskBase CreateSelfUpdateTask(string exeFilePath, PackageDataModel package);

        /// <summary>
        /// Takes all process names in one array, so a single task covers several processes.
        /// </summary>
        TaskBase CreateProcessTerminationTask(string[] processNames);

        TaskBase CreateDeleteTask(string targetPath);
    }
}
