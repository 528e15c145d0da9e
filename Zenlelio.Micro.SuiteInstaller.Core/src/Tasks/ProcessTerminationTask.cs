/*
 * Closes named applications before setup continues. Execute first shows a dialog on the WPF
 * dispatcher that lists the running processes whose names match, case-insensitively, and shows it
 * again each time the user picks Yes. It then looks up the matching processes once more and
 * terminates them. Each process gets its own async close-then-kill task, and the calling thread
 * blocks until every task has finished before success is reported.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks
{
    /// <summary>
    /// Asks the user to close listed applications, then closes or kills whatever is still running.
    /// </summary>
    public class ProcessTerminationTask : TaskBase
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();
        private readonly string[] processNames;

        public ProcessTerminationTask(string[] processNames)
            : base($"Terminate processes {string.Join(", ", processNames)}")
        {
            this.processNames = processNames;
        }

        public override double Weight => 0.2;

        protected override void Execute()
        {
            // The dialog must run on the WPF UI thread; without an application or dispatcher it is
            // skipped and termination goes ahead directly.
            Application.Current?.Dispatcher?.Invoke(ShowTerminateProcessesDialog);
            TerminateProcesses();
        }

        /// <summary>
        /// The loop ends when the user answers No or when no matching process is left. If the
        /// dialog throws, the exception is logged and reported as a failure, but Execute still goes
        /// on to TerminateProcesses afterwards.
        /// </summary>
        private void ShowTerminateProcessesDialog()
        {
            try
            {
                MessageBoxResult dialogResult;
                do
                {
                    dialogResult = ShowTerminationDialog();
                }
                while (dialogResult == MessageBoxResult.Yes);
            }
            catch (Exception ex)
            {
                TelemetryHelper.ReportException(ex);
                logger.Error("Exception when " + Description, ex);
                var msg = Description + "' failed. Exception occurred on invoke!";
                ReportFailure(msg);
            }
        }

        /// <summary>
        /// The process list is read fresh on every call, so a retry sees applications the user
        /// closed in the meantime. Yes is the Retry choice that repeats the check.
        /// </summary>
        private MessageBoxResult ShowTerminationDialog()
        {
            var processes = GetActiveProcesses();

            if (processes.Length > 0)
            {
                // Each name becomes a bullet line; for example, notepad and calc give "•
                // notepad\r\n• calc".
                var procList = processes.Select(p => "• " + p.ProcessName);
                var procListString = string.Join("\r\n", procList);
                MessageBoxResult result = MISADEXMessageBox.ShowDialog(
                    string.Format(StringResources.ProcessTerminationMessage, procListString), MessageBoxType.Info,
                    MessageBoxButton.YesNo, StringResources.Retry, StringResources.Continue);
                return result;
            }

            // No matching processes counts as No, which ends the retry loop.
            return MessageBoxResult.No;
        }

        /// <summary>
        /// The list is read again here, so processes started after the dialog closed are included
        /// as well. If a Kill call throws, WaitAll surfaces it as an AggregateException.
        /// </summary>
        private void TerminateProcesses()
        {
            var tasks = GetActiveProcesses().Select(async p => await TerminateProcessAsync(p).ConfigureAwait(false));
            Task.WaitAll(tasks.ToArray());
            ReportSuccess("All processes terminated");
        }

        private async Task TerminateProcessAsync(Process process)
        {
            // Gives each process one second to close its main window before it is killed.
            var cts = new CancellationTokenSource(1000);
            try
            {
                // CloseMainWindow returns false for a process without a main window. Such a
                // process is not awaited and goes straight to the kill check. A timeout cancels
                // the wait with an exception, which the catch below ignores.
                var closePending = process.CloseMainWindow();
                if (closePending)
                {
                    await process.WaitForExitAsync(cts.Token);
                }
            }
            catch (Exception)
            {
            }

            if (!process.HasExited)
            {
                process.Kill();
            }
        }

        /// <summary>
        /// An empty name array matches nothing, so the dialog shows nothing and no process is
        /// terminated.
        /// </summary>
        private Process[] GetActiveProcesses()
        {
            var processes =
                Process.GetProcesses()
                       .Where(pr => processNames.Any(n => pr.ProcessName.Equals(n, StringComparison.OrdinalIgnoreCase)))
                       .ToArray();
            return processes;
        }
    }
}
