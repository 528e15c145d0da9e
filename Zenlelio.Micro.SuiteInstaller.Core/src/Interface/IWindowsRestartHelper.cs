using System;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    /// <summary>
    /// Checks for pending restarts and logs off, shuts down or reboots Windows.
    /// </summary>
    public interface IWindowsRestartHelper
    {
        bool IsWindowsRestartPending();

        /// <summary>
        /// force closes applications without waiting for them to respond.
        /// </summary>
        void ExitWindows(RestartOptions restartOptions, bool force);
    }

    /// <summary>
    /// Flag values match the Windows ExitWindowsEx flags; Suspend and Hibernate are negative so
    /// they can be recognised.
    /// </summary>
    [Flags]
    public enum RestartOptions
    {
        /// <summary>
        /// Zero, so LogOff is the default when no other flag is set.
        /// </summary>
        LogOff = 0x00000000,

        // Causes the system to shut down and power off.
        PowerOff = 0x00000008,

        // Causes the system to reboot after it shuts down.
        Reboot = 0x00000002,

        ShutDown = 0x00000001,

        Suspend = -1,

        Hibernate = -2,

        /// <summary>
        /// Registered applications are restarted after the reboot.
        /// </summary>
        RestartApps = 0x00000040,
    }
}
