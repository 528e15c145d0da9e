using System.Diagnostics;
using System.Threading.Tasks;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities
{
    /// <summary>
    /// A Process Async extension
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// Asynchronously starts the process
        /// </summary>
        /// <param name="process">The process.</param>
        /// <returns>A <see cref="Task"/> with the <see cref="Process.ExitCode"/>.</returns>
        public static Task<int> StartAsync(this Process process)
        {
            var tcs = new TaskCompletionSource<int>();

            // Must be set before Start, or Exited is never raised.
            process.EnableRaisingEvents = true;

            // Subscribed before Start so a process that exits at once is not missed.
            process.Exited += (_, _) =>
            {
                tcs.SetResult(process.ExitCode);
                // The process is disposed here, so callers must not touch it after the task
                // completes.
                process.Dispose();
            };

            // If Start throws, the exception surfaces here rather than through the task.
            process.Start();

            return tcs.Task;
        }

        /// <summary>
        /// Synchronously starts and waits for exit.
        /// </summary>
        /// <param name="process">The process.</param>
        public static int StartAndWaitForExit(this Process process)
        {
            // Blocks the calling thread until exit. The process is not disposed.
            process.Start();
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
