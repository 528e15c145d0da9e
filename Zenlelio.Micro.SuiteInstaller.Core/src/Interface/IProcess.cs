/*
 * Wraps process calls: find processes by name, start one by path, start one and wait for its exit
 * with an int result and an optional out process id, and wait for the children of a parent process
 * id.
 */
using System.Diagnostics;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IProcess
    {
        Process[] GetProcessesByName(string fileName);

        void Start(string path);

        int StartAndWaitForExit(ProcessStartInfo processStartInfo, out int pid);

        int StartAndWaitForExit(ProcessStartInfo processStartInfo);
        void WaitChildProcesses(int parentProcessId);
    }
}
