/*
 * Tracks reboot needs: flags for required and occurred, a check for pending requests, a count of
 * RunOnce registry entries, and DetectRebootRequest, which takes an exit code, a prior count and a
 * reboot code, with an optional flag that defaults to false.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IRebootService
    {
        bool RebootRequired { get; }

        bool RebootOccurred { get; }

        void CheckPendingRebootRequest();

        int CountRunOnceRegistryEntries();

        bool DetectRebootRequest(int processExitCode, int preRunCount, int rebootCode, bool rebootRequired = false);

        void ShowRestartDialog(string message);

        void PrepareForRestart();
    }
}
