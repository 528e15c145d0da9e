using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using log4net;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Msi;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.Win32.WindowsInstaller;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

/// <summary>
/// A task for executing an installation.
/// </summary>
public class InstallerExecutionTask : ExecutionTask
{
    /// <summary>
    /// The logger for the class
    /// </summary>
    private static readonly ILog logger = LoggerFactory.GetLogger();

    /// <summary>
    /// The MSI engine
    /// </summary>
    private readonly IMsiEngine msiEngine;

    /// <summary>
    /// The reboot service
    /// </summary>
    private readonly IRebootService rebootService;

    /// <summary>
    /// The installer package file name.
    /// </summary>
    private readonly string command;

    /// <summary>
    /// The installer directory path.
    /// </summary>
    private readonly string path;

    /// <summary>
    /// The RebootCode for the current installation.
    /// </summary>
    private readonly int rebootCode;

    /// <summary>
    /// Is a reboot required by this installation?
    /// </summary>
    private readonly bool rebootRequired;

    /// <summary>
    /// The type of the action to be performed.
    /// </summary>
    private readonly ActionType action;

    /// <summary>
    /// The msi arguments provided by consuming application.
    /// </summary>
    private readonly MsiArguments msiArguments;

    /// <summary>
    /// Avoid any detailed logging of parameters
    /// </summary>
    private readonly bool suppressParameterLogging;

    /// <summary>
    /// The msi error mesasge file name.
    /// </summary>
    private readonly string errorMessageFileName;

    /// <summary>
    /// Initializes a new instance of the <see cref="InstallerExecutionTask" /> class.
    /// </summary>
    public InstallerExecutionTask(ActionType action,
                                  string command,
                                  string parameters,
                                  bool suppressParameterLogging,
                                  [NotNull] string path,
                                  int rebootCode,
                                  string errorMessageFileName,
                                  bool rebootRequired = false)
        : base("Msi execution of '" + command + "'")
    {
        this.action = action;
        this.path = path ?? throw new ArgumentNullException(nameof(path));
        this.command = command ?? throw new ArgumentNullException(nameof(command));
        msiEngine = ServiceLocator.GetInstance<IMsiEngine>();
        rebootService = ServiceLocator.GetInstance<IRebootService>();
        msiArguments = new MsiArguments(parameters);
        this.suppressParameterLogging = suppressParameterLogging;
        this.rebootCode = rebootCode;
        this.errorMessageFileName = errorMessageFileName;
        this.rebootRequired = rebootRequired;
    }

    /// <summary>
    /// Gets the weight factor of the progress of this task.
    /// </summary>
    public override double Weight => 1;

    /// <summary>
    /// Execute the specific task oriented work. In case of exceptions/errors the task itself has to
    /// invoke the method <see cref="WorkUnitBase.ReportFailure" />, which sets the status to <see
    /// cref="WorkUnitBase.Failed" />. Use the <see
    /// cref="WorkUnitBase.ReportProgress(string, string, double)" /> to report progress of the work
    /// unit.
    /// </summary>
    protected override void Execute()
    {
        string progressText = string.Format(StringResources.ExecutionDescription, command);
        ReportProgress(progressText, command, 0, 100);

        // For a removal found by upgrade code, the product code is looked up first; an empty
        // string is stored when none is installed.
        if (action == ActionType.Remove && msiArguments?.UpgradeCode != null)
        {
            var productCode = msiEngine.GetProductCodeByUpgradeCode(msiArguments.UpgradeCode);
            msiArguments.ProductCode = productCode ?? "";
        }

        // Check if there is an error message file
        // Delete the file in case it is present.
        DeleteFile(errorMessageFileName);

        var resolvedCommand = ResolveWildcards(command, path);
        var packagePath = path.JoinPath(resolvedCommand);
        string actionText = action == ActionType.Add ? "installation" : "deinstallation";
        actionText = actionText + " of package '" + command + "'";

        // Arguments are logged only when not suppressed.
        if (!suppressParameterLogging)
        {
            actionText += $" (Args: '{msiArguments}', Directory: '{path}').";
        }

        logger.Info("Starting " + actionText);         

        try
        {
            // The RunOnce entries are counted before the installer runs so the reboot check can
            // compare them with the count afterwards.
            int runOnceRegEntriesCount = rebootService.CountRunOnceRegistryEntries();         
            MsiError nExitcode = ExecuteInstallation(packagePath);
            bool finalRebootRequired = rebootService.DetectRebootRequest((int)nExitcode, runOnceRegEntriesCount, rebootCode, rebootRequired);

            ReportProgress(progressText, command, 10, 10);

            // Exit codes for success, reboot started and reboot needed all count as success; the
            // reboot flag is passed on separately.
            if (nExitcode.In(MsiError.NoError, MsiError.SuccessRebootInitiated, MsiError.SucessRebootRequired))
            {
                logger.Info($"Installation of package '{packagePath}' has finished with exit code {nExitcode}.");
                ReportSuccess($"Executed {progressText}", finalRebootRequired);
            }
            else
            {
                logger.Warn($"Installation of package '{packagePath}' has failed with exit code {nExitcode}.");

                string errorMessage = nExitcode == MsiError.DiskFull ? $"Failed {progressText} with exit code {(int)nExitcode} (There is not enough space on the disk.)" : $"Failed {progressText} with exit code {(int)nExitcode}";
                string errorMsiMessage = GetFileContent(errorMessageFileName);

                string returnValue = errorMsiMessage.HasContent() ? errorMessage + ": " + errorMsiMessage : errorMessage;
                // On failure, a detected reboot request is passed as causedRestart.
                ReportFailure(returnValue, causedRestart: finalRebootRequired);
                DeleteFile(errorMessageFileName);
            }
        }
        catch (Exception e)
        {
            logger.Error("Exception when " + progressText, e);
            TelemetryHelper.ReportException(e);
            ReportProgress(progressText, command, 10, 10);
            ReportFailure("Installation of '" + packagePath + "' could not be started!");
        }
    }

    /// <summary>
    /// Executes the installation with MsiExec or MsiEngine.
    /// </summary>
    private MsiError ExecuteInstallation(string packagePath)
    {
        // Non-silent installs run through msiexec.exe with its own window; silent installs go
        // through the MSI engine with progress events.
        if (!msiArguments.IsSilentInstallation)
        {
            return InstallWithMsiExec(packagePath);
        }

        return InstallWithMsiEngine(packagePath);
    }

    /// <summary>
    /// Installs with the MsiExec.exe helper executable.
    /// </summary>
    /// <returns></returns>
    private MsiError InstallWithMsiExec(string packagePath)
    {
        var processInfo = new ProcessStartInfo
        {
            WindowStyle = ProcessWindowStyle.Normal,
            UseShellExecute = true,
            FileName = "msiexec.exe",
        };

        // The old log file is deleted before running so any log read after a failure belongs to
        // this run.
        FileSystem.DeleteFile(msiArguments.LogFile);

        switch (action)
        {
            case ActionType.Add:
                processInfo.Arguments = $"/i \"{packagePath}\" {msiArguments}";
                break;

            case ActionType.Remove:
                // Removal passes the package key instead of the package path.
                processInfo.Arguments = $"/x {msiArguments.PackageKey} {msiArguments}";
                break;

            default:
                break;
        }

        string loggedArguments = suppressParameterLogging ? "***" : processInfo.Arguments;
        logger.Info($"Starting external process '{processInfo.FileName}' (Args: '{loggedArguments}', WorkingDirectory: '{processInfo.WorkingDirectory}').");
        var process = ServiceLocator.GetInstance<IProcess>();
        var exitCode = process.StartAndWaitForExit(processInfo);
        logger.Info($"External process '{processInfo.FileName}' finished with exit code {exitCode}.");

        // The codes 0, 1641 and 3010 mean success, reboot started and reboot needed; any other
        // code sends the installer log to telemetry.
        if (!exitCode.In(0, 1641, 3010))
        {
            // if not success, reboot initiated or reboot required!
            var installationLog = FileSystem.File.Exists(msiArguments.LogFile)
                                      ? FileSystem.File.ReadAllText(msiArguments.LogFile)
                                      : string.Empty;

            TelemetryHelper.ReportFailedInstallation(exitCode, installationLog);
        }

        return (MsiError)exitCode;
    }

    /// <summary>
    /// Installs the with the MsiEngine class.
    /// </summary>
    private MsiError InstallWithMsiEngine(string packagePath)
    {
        MsiError exitCode;
        try
        {
            // The handler is detached in the finally block, so a failed install leaves no handler
            // attached to the shared engine.
            msiEngine.MsiProgress += OnMsiProgress;

            exitCode = action switch
            {
                ActionType.Add => msiEngine.InstallPackage(packagePath, msiArguments.ToString()),
                ActionType.Remove => msiEngine.UninstallPackage(packagePath, msiArguments.ToString()),
                _ => throw new ArgumentException(),
            };

            if (!exitCode.In(MsiError.NoError, MsiError.SuccessRebootInitiated, MsiError.SucessRebootRequired))
            {
                var installationLog = string.Join(Environment.NewLine, msiEngine.InstallationLog);
                TelemetryHelper.ReportFailedInstallation((int)exitCode, installationLog);
            }
        }
        finally
        {
            msiEngine.MsiProgress -= OnMsiProgress;
        }

        return exitCode;
    }

    /// <summary>
    /// Called when [MSI progress].
    /// </summary>
    private void OnMsiProgress(object sender, double e)
    {
        ReportProgress(StringResources.InstallDescription, command, e);
    }
}
