/*
 * Creates the concrete task for each installer step and logs which one was chosen. Deployment
 * requests become a copy for file URIs and a download otherwise. Execution requests may first have
 * their command rewritten through the command-line resolver. They then go to
 * InstallerExecutionTask for .msi files or msiexec.exe, and to ProcessExecutionTask for everything
 * else.
 */
using System;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

public class TaskFactory : ITaskFactory
{
    private static readonly ILog logger = LoggerFactory.GetLogger();
    private readonly ICommandLineResolverService commandResolverService;

    public TaskFactory(ICommandLineResolverService commandResolverService)
    {
        this.commandResolverService = commandResolverService;
    }

    public TaskBase CreateUnzipTask(string targetPath)
    {
        logger.Info("Creating unzip task.");
        return new UnzipTask(targetPath);
    }

    public TaskBase CreateMutexTask(string description, string targetPath, bool writeHash)
    {
        logger.Info("Creating mutex file creation task.");
        return new MutexFileCreationTask(description, targetPath, writeHash);
    }

    public TaskBase CreateDeploymentVerificationTask(string targetPath)
    {
        logger.Info("Creating deployment verification task.");
        return new DownloadVerificationTask(targetPath);
    }

    public TaskBase CreateDeploymentTask(Uri sourceUri, string targetPath, long fileSize, string md5Hash, string downloadPurpose)
    {
        // File URIs ignore size, MD5 hash and purpose; only the download task receives those.
        if (sourceUri.IsFile)
        {
            logger.Info($"Creating copy task ('{sourceUri.LocalPath}' --> '{targetPath}').");
            return new CopyTask(sourceUri, targetPath);
        }

        logger.Info($"Creating deployment task ('{sourceUri.AbsoluteUri}' --> '{targetPath}').");
        return new DownloadTask(sourceUri, targetPath, fileSize, md5Hash, downloadPurpose);
    }

    public TaskBase CreateExecutionTask(Stage stage, ActionType actionType, [System.Diagnostics.CodeAnalysis.NotNull] string workingDirectory,
                                        ExecutionDataModel executionData)
    {
        var command = executionData.Command;
        var commandLineParameters = executionData.CommandLineParameters;
        var suppressParameterLogging = executionData.SuppressParameterLogging;
        var rebootCode = executionData.RebootCode;
        var errorMessageFileName = executionData.ErrorMessageFileName;
        var rebootRequired = executionData.RebootRequired;
        var useShellExecute = executionData.UseShellExecute;

        // Only removals of entries with a registry path identifier go through the resolver; all
        // other commands are used as given.
        if (executionData.HasRegistryPathIdentifier && actionType == ActionType.Remove)
        {
            var resolved = this.commandResolverService.TryResolveCommandLine(
                command, out var resolvedCommand, out var appendedParameters, out var resolvedWorkingDirectory);
            if (resolved)
            {
                command = resolvedCommand;
                // Resolver parameters go in front of the configured ones with a space, so
                // '/uninstall' and '/quiet' become '/uninstall /quiet'; the resolved working
                // directory replaces the one passed in.
                commandLineParameters = appendedParameters + " " + commandLineParameters;
                workingDirectory = resolvedWorkingDirectory;
            }
            else if (!string.IsNullOrEmpty(resolvedCommand))
            {
                // A failed resolution that still produced a command uses that command but keeps
                // the original parameters and working directory.
                logger.Warn(
                    $"Could not successfully resolve registry command ('{command}') to ('{resolvedCommand}').");
                command = resolvedCommand;
            }
        }

        // InstallerExecutionTask is not given the progress log file, success exit codes or
        // shell-execute flag; those reach only ProcessExecutionTask.
        if (command.GetExtension() == ".msi" || command.Equals("msiexec.exe"))
        {
            logger.Info("Creating installer execution task ('" + command + "').");
            return new InstallerExecutionTask(
                actionType, command, commandLineParameters, suppressParameterLogging, workingDirectory,
                rebootCode, errorMessageFileName, rebootRequired);
        }

        logger.Info("Creating process execution task ('" + command + "').");
        return new ProcessExecutionTask(
            workingDirectory, actionType, command, commandLineParameters, suppressParameterLogging,
            executionData.ProgressLogFile, rebootCode, executionData.SuccessExitCodes, errorMessageFileName,
            rebootRequired, useShellExecute);
    }

    public TaskBase CreateSelfUpdateTask(string exeFilePath, PackageDataModel package)
    {
        logger.Info("Creating self update task ('" + exeFilePath + "').");
        return new SelfUpdateExecutionTask(exeFilePath, package);
    }

    public TaskBase CreateProcessTerminationTask(string[] processNames)
    {
        // Names are joined only for the log line; the array is passed on as is.
        logger.Info("Creating process termination task ('" + string.Join(", ", processNames) + "').");
        return new ProcessTerminationTask(processNames);
    }

    public TaskBase CreateDeleteTask(string targetPath)
    {
        logger.Info("Creating delete task.");
        return new DeleteTask(targetPath);
    }
}
