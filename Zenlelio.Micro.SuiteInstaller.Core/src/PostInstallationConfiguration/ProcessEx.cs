/*
 * Wraps System.Diagnostics.Process behind IProcess for three jobs: opening a path through the
 * shell, starting a process and returning its exit code, and waiting for every descendant of a
 * process. WaitChildProcesses takes one snapshot of all running processes and asks ntdll for each
 * one's parent id through NtQueryInformationProcess. It builds a parent-to-children map from those
 * ids, then walks the map recursively from the given id and waits on each descendant in turn.
 * Processes that cannot be queried are logged and skipped, so the wait covers only descendants
 * visible at snapshot time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.PostInstallationConfiguration
{
    public class ProcessEx : IProcess
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        public Process[] GetProcessesByName(string fileName)
            => Process.GetProcessesByName(fileName);

        public void Start(string path)
        {
            // With UseShellExecute the shell opens the path with its associated program, so
            // documents and folders can be passed, not only executables.
            var startInfo = new ProcessStartInfo { FileName = path, UseShellExecute = true };
            Process.Start(startInfo);
        }

        public int StartAndWaitForExit(ProcessStartInfo processStartInfo, out int processId)
        {
            var processorCustomAction = new Process { StartInfo = processStartInfo };
            var exitCode = ProcessHelper.StartAndWaitForExit(processorCustomAction);
            // The id is read after ProcessHelper returns, giving callers a parent id they can pass
            // to WaitChildProcesses.
            processId = processorCustomAction.Id;
            return exitCode;
        }

        public int StartAndWaitForExit(ProcessStartInfo processStartInfo)
            => ProcessHelper.StartAndWaitForExit(new Process { StartInfo = processStartInfo });

        public void WaitChildProcesses(int parentProcessId)
        {
            var parentChildMapping = BuildParentChildMapping(parentProcessId);
            // Descendants come back depth first: with a map {100: [200, 300], 200: [400]}, id 100
            // yields 200, 400, 300.
            var childProcessIds = GetAllChildProcessIds(parentProcessId, parentChildMapping);

            if (childProcessIds.Any())
            {
                // The waits run one after another in that order, so the call returns only after
                // every listed descendant has exited or failed lookup.
                foreach (var processId in childProcessIds)
                {
                    try
                    {
                        var process = Process.GetProcessById(processId);
                        logger.Info($"Child process started: '{process.ProcessName}'");
                        // WaitForExit is called without a timeout, so a descendant that keeps
                        // running holds this call until it ends.
                        process.WaitForExit();
                        logger.Info($"Child process finished: '{process.ProcessName}'");
                    }
                    catch (ArgumentException ex)
                    {
                        // Handle the case where the process ID doesn't exist or has already exited
                        logger.Info($"Process with ID {processId} does not exist or has already exited.", ex);
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"Error occurred while retrieving process by ID: '{processId}'", ex);
                    }
                }
            }
            else
            {
                logger.Info("No child processes found.");
            }
        }

        /// <summary>
        /// Receives the basic process information block; only InheritedFromUniqueProcessId, the
        /// parent id, is read from it.
        /// </summary>
        private struct ProcessBasicInformation
        {
            public long ExitStatus;
            public long PebBaseAddress;
            public long AffinityMask;
            public long BasePriority;
            public long UniqueProcessId;
            public long InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll", SetLastError = true)]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
            ref ProcessBasicInformation processInformation, int processInformationLength, ref int returnLength);

        private Dictionary<int, List<int>> BuildParentChildMapping(int parentProcessId)
        {
            var parentChildMap = new Dictionary<int, List<int>>();
            logger.Info($"Scan all processes to find child processes by parent process id: {parentProcessId}");

            // The process list is a single snapshot, so a process started after this point is not
            // in the map and is not waited on.
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    // Reading SafeHandle opens the process and can throw, which the catch clauses
                    // below handle per process so the scan goes on.
                    if (!process.SafeHandle.IsInvalid)
                    {
                        var pbi = new ProcessBasicInformation();
                        var returnLength = 0;
                        var status = NtQueryInformationProcess(process.SafeHandle.DangerousGetHandle(), 0,
                            ref pbi, Marshal.SizeOf(pbi), ref returnLength);

                        // A nonzero NTSTATUS means the query failed, and that process is left out
                        // of the map.
                        if (status == 0)
                        {
                            // The parent id is narrowed to int to match Process.Id; each process
                            // is filed under its parent, so one parent may collect several
                            // children.
                            var parentId = (int)pbi.InheritedFromUniqueProcessId;
                            var childProcessId = process.Id;

                            if (!parentChildMap.ContainsKey(parentId))
                            {
                                parentChildMap[parentId] = new List<int>();
                            }

                            parentChildMap[parentId].Add(childProcessId);
                        }
                    }
                }
                catch (Win32Exception ex) when (ex.NativeErrorCode == 5)
                {
                    // Ignore Access denied -> continue
                    logger.Info($"Ignore Access Denied exception for process ID {process.Id} during detecting process relationship.", ex);
                }
                catch (InvalidOperationException ex)
                {
                    // Ignore "Process has exited" -> continue
                    logger.Info($"Ignore InvalidOperationException for process ID {process.Id} during detecting process relationship.", ex);
                }
                catch (Exception ex)
                {
                    logger.Error($"Exception occurred during detecting process relationship.", ex);
                }
            }

            return parentChildMap;
        }

        private List<int> GetAllChildProcessIds(int parentProcessId, Dictionary<int, List<int>> parentChildMap)
        {
            var childProcessIds = new List<int>();

            // A process with no entry in the map has no children, which ends this branch of the
            // recursion with an empty list.
            if (parentChildMap.ContainsKey(parentProcessId))
            {
                foreach (var childPid in parentChildMap[parentProcessId])
                {
                    logger.Info($"Process: {childPid} is child process of {parentProcessId}.");
                    childProcessIds.Add(childPid);
                    childProcessIds.AddRange(GetAllChildProcessIds(childPid, parentChildMap));
                }
            }

            return childProcessIds;
        }
    }
}
