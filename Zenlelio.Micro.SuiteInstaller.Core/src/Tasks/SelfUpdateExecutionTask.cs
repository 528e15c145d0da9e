/*
 * Replaces the running installer with a newer version. Execute launches msiexec on the package's
 * MSI, which is found under localPath, reports success and then asks the current process to close.
 * The install runs elevated through shell execute with the runas verb, and the task does not wait
 * for it. UninstallMsi removes the product by ApplicationEnvironment.ProductId in quiet mode and
 * waits for msiexec to finish. Both methods build a per-version log path under the common
 * application data folder, and both throw FileNotFoundException before starting anything if the
 * MSI file is missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

/// <summary>
/// Starts the MSI of the new installer version and then closes the running installer so its files
/// can be replaced.
/// </summary>
public class SelfUpdateExecutionTask : TaskBase
{
    private static readonly ILog logger = LoggerFactory.GetLogger();
    private readonly string localPath;
    private readonly PackageDataModel package;

    public SelfUpdateExecutionTask(string localPath, PackageDataModel package)
        : base("Self update task")
    {
        this.localPath = localPath;
        this.package = package;
    }

    /// <inheritdoc />
    public override double Weight => 1;

    /// <summary>
    /// name is a directory that may contain environment variables and is expanded before msi is
    /// joined to it. For example, msi "Suite.msi" with version 2.1 writes its log to
    /// "SuiteMsi_2.1.uninstall.log".
    /// </summary>
    internal void UninstallMsi(string name, string msi, params string[] args)
    {
        var logPath = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}" +
                      $"\\Selmenex Zenlelio\\Logging\\{msi.GetFileNameWithoutExtension()}Msi_{package.Version}.uninstall.log";
        var msipath = name.ExpandEnvironmentVariables().JoinPath(msi);

        if (!File.Exists(msipath))
        {
            throw new FileNotFoundException("Could no find Msi uninstaller", msipath);
        }

        try
        {
            logger.Info("Uninstalling " + name + ", logging to " + logPath);
            Process process = new Process();
            process.StartInfo.FileName = "msiexec.exe";
            // Removes the product by its code in quiet mode with verbose logging; the braces
            // around the code are doubled inside the interpolated string.
            process.StartInfo.Arguments =
                $"/x {{{ApplicationEnvironment.ProductId}}} /qn /l*vx \"{logPath}\"  " + string.Join(' ', args);
            process.StartInfo.UseShellExecute = true;
            logger.Debug("Start installation with " + process.StartInfo.Arguments, nameof(this.UninstallMsi));
            process.StartInfo.Verb = "runas";
            process.Start();
            // This call blocks until msiexec exits. A nonzero exit code only shows a message box
            // and is not thrown, so the caller sees a normal return.
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                MessageBox.Show("Uninstallation of " + msi + " may not work on Zenlelio Computers until the signature is fixed.");
            }
        }
        catch (Exception e)
        {
            TelemetryHelper.ReportException(e);
            logger.Exception(e, nameof(this.UninstallMsi));
            // The exception is rethrown after telemetry and logging, so the caller receives the
            // original exception with its stack trace.
            throw;
        }
    }

    /// <inheritdoc />
    protected override void Execute()
    {
        // Installing only starts msiexec and does not wait, since the installer is about to shut
        // down.
        this.InstallMsi(localPath, package.InstallData.Command, package.InstallData.CommandLineParameters);
        this.ReportSuccess(package.Id + " started installation");
        this.Shutdown();
    }

    /// <summary>
    /// args carries the package's CommandLineParameters as one element. It is appended after the
    /// /le option, which logs only error messages.
    /// </summary>
    private void InstallMsi(string name, string msi, params string[] args)
    {
        var logPath = Environment.SpecialFolder.CommonApplicationData.GetFolder()
                                .JoinPath($"Selmenex Zenlelio\\Logging\\{msi.GetFileNameWithoutExtension()}Msi_{package.Version}.install.log");
        var msiPath = name.ExpandEnvironmentVariables().JoinPath(msi);

        if (!File.Exists(msiPath))
        {
            throw new FileNotFoundException("Could not find Msi installer", msiPath);
        }

        try
        {
            logger.Info("Installing " + name + ", logging to " + logPath);
            Process process = new Process();
            process.StartInfo.FileName = "msiexec.exe";
            process.StartInfo.Arguments = $"/i \"{msiPath}\" /le \"{logPath}\" " + string.Join(' ', args);
            process.StartInfo.UseShellExecute = true;
            logger.Debug("Start installation with " + process.StartInfo.Arguments, nameof(this.InstallMsi));
            process.StartInfo.Verb = "runas";
            // Start returns as soon as msiexec has launched. If the elevation prompt is declined,
            // Start throws; the exception is reported and rethrown, so Execute never reaches
            // ReportSuccess or Shutdown.
            process.Start();
        }
        catch (Exception e)
        {
            TelemetryHelper.ReportException(e);
            logger.Exception(e, nameof(this.InstallMsi));
            throw;
        }
    }

    /// <summary>
    /// Asks the current process to close its main window; Environment.Exit is used only if that
    /// attempt throws.
    /// </summary>
    private void Shutdown(Process? thisProcess = null)
    {
        logger.Debug("Start to shut down...", nameof(this.Shutdown));

        try
        {
            thisProcess ??= Process.GetCurrentProcess();
            // CloseMainWindow only posts a close request to the main window. Close and Dispose
            // then release this Process object, not the process itself, so the application ends
            // only once its own window has closed.
            thisProcess.CloseMainWindow();
            thisProcess.Close();
            thisProcess.Dispose();
            Thread.Sleep(0);
        }
        catch (Exception e)
        {
            TelemetryHelper.ReportException(e);
            logger.Exception(e, nameof(this.Shutdown));
            // The exception's HResult is used as the process exit code.
            Environment.Exit(e.HResult);
        }
    }
}
