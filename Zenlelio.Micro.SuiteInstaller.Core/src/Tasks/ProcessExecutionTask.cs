/*
 * Runs one external command as an installation step and turns its exit code into a task result.
 * Execute builds a ProcessStartInfo, sending .msi files through msiexec with a fixed quiet,
 * no-restart argument set. It clears old progress and error files, then blocks until the process
 * ends and, for commands not run as msiexec, until its child processes end too. While it waits, a
 * 100 ms timer polls the progress log file and republishes its newest percentage through
 * ReportProgress. The RunOnce entry count taken before the run feeds reboot detection, and the
 * outcome goes out through ReportSuccess or ReportFailure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

public class ProcessExecutionTask : ExecutionTask
{
    /// <summary>
    /// Compared by exact, case-sensitive string equality, both against the command and against
    /// startInfo.FileName.
    /// </summary>
    private const string Msiexec = "msiexec.exe";
    private static readonly ILog logger = LoggerFactory.GetLogger();

    private readonly string command;
    private readonly bool suppressParameterLogging;
    private readonly string commandLineParameters;
    private readonly string progressLogFile;
    private readonly int rebootCode;
    private readonly bool rebootRequired;
    private readonly bool useShellExecute;
    private readonly int[] successExitCodes;
    private readonly string workingDirectory;
    private readonly string errorMessageFileName;
    private readonly ActionType action;
    /// <summary>
    /// Last percentage published by the polling timer; it starts at 0, so a progress file whose
    /// newest value is 0 publishes nothing.
    /// </summary>
    private int lastProgress;

    public ProcessExecutionTask([System.Diagnostics.CodeAnalysis.NotNull] string workingDirectory, ActionType action, string command, string commandLineParameters, bool suppressParameterLogging, string progressLogFile, int rebootCode,
                                int[] successExitCodes, string errorMessageFileName, bool rebootRequired = false, bool useShellExecute = true)
        : base($"Process execution of '{command}'")
    {
        this.workingDirectory = workingDirectory;
        this.command = command;
        this.suppressParameterLogging = suppressParameterLogging;
        // Stored as empty rather than null, so Arguments is always set to a string in both
        // branches of Execute.
        this.commandLineParameters = commandLineParameters ?? string.Empty;
        // Passed through NormalizeFilePath with the working directory; the timer callback polls
        // this stored value.
        this.progressLogFile = NormalizeFilePath(workingDirectory, progressLogFile);
        this.rebootCode = rebootCode;
        this.useShellExecute = useShellExecute;
        this.successExitCodes = successExitCodes;
        this.errorMessageFileName = errorMessageFileName;
        this.rebootRequired = rebootRequired;
        this.action = action;
    }

    /// <inheritdoc />
    public override double Weight => 1.0;

    /// <inheritdoc />
    protected override void Execute()
    {
        var description = StringResources.ExecutionDescription;

        // Publishes 1 of 100 (Progress 0.01) so the task shows as started before the process
        // exists.
        ReportProgress(description, command, 1, 100);

        // start an external executable with it's own interface
        var startInfo = new ProcessStartInfo { WindowStyle = ProcessWindowStyle.Normal, UseShellExecute = useShellExecute };

        if (workingDirectory != null)
        {
            startInfo.WorkingDirectory = workingDirectory;
        }

        var fileName = command.GetFileName();
        // For a rooted command the folder is the command's own directory, otherwise the working
        // directory; ResolveWildcards gets the file name and that folder, and its result is joined
        // back onto the folder.
        var cwd = command.IsPathRooted() ? command.GetDirectoryName() : workingDirectory;
        var executableFileName = ResolveWildcards(fileName, cwd);

        var path = cwd.JoinPath(executableFileName);

        // The extension is lowercased before the check, so '.MSI' also takes this branch; the
        // package path becomes an argument to msiexec rather than the executable.
        if (command.GetExtension()?.ToLowerInvariant() == ".msi")
        {
            startInfo.FileName = Msiexec;

            var normalizedPath = path.NormalizePath();
            // /qb! shows basic UI without a cancel button, and /norestart with
            // REBOOT=REALLYSUPPRESS keeps Windows Installer from restarting, leaving reboots to
            // the detection below.
            startInfo.Arguments = $"/i \"{normalizedPath}\" /qb! {commandLineParameters} /norestart REBOOT=REALLYSUPPRESS";
        }
        else
        {
            //If we execute msiexec it is relative to system root otherwise it is relative to the command the process is beeing called with
            startInfo.FileName = command == Msiexec ? Msiexec : path;
            startInfo.Arguments = commandLineParameters;
            // The runas verb requests elevation; Verb only takes effect when UseShellExecute is
            // true.
            startInfo.Verb = "runas";
        }

        var progressLogFileLocation = NormalizeFilePath(workingDirectory, progressLogFile);
        DeleteFile(progressLogFileLocation); // delete tracing log file, if it exists; it should be created by the current execution
        // Also cleared up front, so any error text read after the run comes from this run.
        DeleteFile(errorMessageFileName);

        var message = "'" + startInfo.FileName + "'";
        // When suppressParameterLogging is set, only the file name is logged; the same message is
        // reused in the success result and the exception log.
        if (!suppressParameterLogging)
        {
            message += $" (Args: '{startInfo.Arguments}', WorkingDirectory: '{startInfo.WorkingDirectory}')";
        }

        logger.Info("Starting external process " + message + ".");

        try
        {
            // Fetched inside the try, so an exception while obtaining the services is reported as
            // a failed start.
            var rebootService = ServiceLocator.GetInstance<IRebootService>();
            var processService = ServiceLocator.GetInstance<IProcess>();
            // detect any pending reboot for the RunOnce registry key before starting the command
            var preCommandPendingRebootRequestCounter = rebootService.CountRunOnceRegistryEntries();

            // Traces progress (percentage) given from the external process via progressLogFile        
            using (new Timer(OnProgressTracingTimerTick, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(100)))
            {
                // wait for termination of external process
                var exitCode = processService.StartAndWaitForExit(startInfo, out var startProcess);

                logger.Info($"Process '{startInfo.FileName}' finished with exit code {exitCode}.");

                // Wait for child processes to finish
                if (!startInfo.FileName.Equals(Msiexec))
                {
                    // Fixed 3 s pause before waiting on child processes; skipped when the file run
                    // is msiexec, which includes every .msi command.
                    Thread.Sleep(3000);
                    processService.WaitChildProcesses(startProcess);
                }

                // detect any pending reboot for the RunOnce registry key after finishing the command
                var reboot = rebootService.DetectRebootRequest(
                    exitCode, preCommandPendingRebootRequestCounter, rebootCode, rebootRequired);

                //If the command doesn't have any success exit codes, check if execution was fine on return code zero.
                //Otherwise only success with one of the predefined success exit codes.                    
                if (successExitCodes?.Any() == true ? !exitCode.In(successExitCodes) : exitCode != 0)
                {
                    // Reached when the exit code fails the rule above: with SuccessExitCodes {0,
                    // 3010}, exit 3010 passes but 1603 lands here; with none given, only 0 passes.
                    var errorFileContent = GetFileContent(errorMessageFileName);
                    var error = errorFileContent.HasContent()
                        ? $"Process returned with exit code {exitCode}: {errorFileContent}"
                        : $"Process returned with exit code {exitCode}.";

                    // The reboot flag from DetectRebootRequest is passed on even for failures.
                    ReportFailure(error, reboot);
                    // Removed only after its content has gone into the failure text.
                    DeleteFile(errorMessageFileName);
                }
                else
                {
                    ReportSuccess("Executed " + message + ".", reboot);
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception while starting, waiting or evaluating ends here.
            logger.Error("Exception when executing process " + message, ex);
            TelemetryHelper.ReportException(ex);
            // Reports 10 of 10 (Progress 1.0) so the task reads as finished before the failure,
            // which never claims a reboot.
            ReportProgress(description, command, 10, 10);
            ReportFailure("Installation of '" + startInfo.FileName + "' could not be started!", false);
        }
    }

    private void OnProgressTracingTimerTick(object? sender)
    {
        // The lock keeps timer ticks from running concurrently when one read outlasts the 100 ms
        // period, so only one tick at a time checks and sets lastProgress.
        lock (this)
        {
            if (File.Exists(progressLogFile))
            {
                var lines = ReadTextFile(progressLogFile);
                // Reversed so FirstOrDefault finds the newest non-empty line, skipping the empty
                // entry left after a final CRLF.
                Array.Reverse(lines);

                var newestLineWithContent = lines.FirstOrDefault(l => l.HasContent());

                if (newestLineWithContent != null)
                {
                    var tokens = newestLineWithContent.Split('|');

                    // Expected line format is 'text|percent': 'Copying files|45' publishes
                    // 'Copying files' at 45 of 100 (0.45). Lines without a '|', lines with a
                    // non-integer second field, and unchanged values are ignored.
                    if (tokens.Length > 1 && int.TryParse(tokens[1], out var progress) && progress != lastProgress)
                    {
                        lastProgress = progress;
                        ReportProgress(tokens[0], command, progress, 100);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the whole file in one pass with FileShare.ReadWrite, so the external process can keep
    /// the file open for writing while it is polled.
    /// </summary>
    private string[] ReadTextFile(string filename)
    {
        byte[] buffer;
        using (var fileStream = FileSystem.File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            // only read file once to prevent modifications in between reads
            var length = Convert.ToInt32(fileStream.Length);
            buffer = new byte[length];
            fileStream.Read(buffer, 0, length);
        }

        // Decoded as UTF-8 and split only on CRLF; a file with bare LF endings comes back as a
        // single entry.
        return System.Text.Encoding.UTF8.GetString(buffer).Split("\r\n");
    }
}
