/*
 * Tells whether Windows waits for a restart by checking three registry markers under the local
 * machine hive, and logs off, shuts down, restarts, suspends or hibernates the machine. The
 * registry is read through the injected IRegistry. ExitWindows first enables the shutdown
 * privilege in the process token, then calls the native function that fits the option. Every
 * failing native call becomes a Win32Exception that carries the last Win32 error.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using DotNetWindowsRegistry;
using Microsoft.Win32;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.Win32;

/// <summary>
/// Reads the markers Windows leaves when a restart is pending, and logs off, shuts down or
/// restarts Windows through ExitWindowsEx.
/// </summary>
public class WindowsRestartHelper : IWindowsRestartHelper
{
    /// <summary>
    /// For these two keys only their presence counts; none of their values is read.
    /// </summary>
    private const string ComponentBasedServicingRebootPendingKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending";
    private const string WindowsUpdateRebootRequiredKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired";
    /// <summary>
    /// Session Manager itself is expected to exist, so for it only the presence of the value below
    /// counts.
    /// </summary>
    private const string SessionManagerKey = @"SYSTEM\CurrentControlSet\Control\Session Manager";
    private const string PendingFileRenameOperationsValue = "PendingFileRenameOperations";

    /// <summary>
    /// OR-ed into the ExitWindowsEx flags when force is true.
    /// </summary>
    private const uint EWX_FORCE = 0x00000004;
    /// <summary>
    /// These three reason parts are OR-ed into the one dwReason that ExitWindowsEx receives: a
    /// planned shutdown made by an application for an installation.
    /// </summary>
    private const uint SHTDN_REASON_MAJOR_APPLICATION = 0x00040000;
    private const uint SHTDN_REASON_MINOR_INSTALLATION = 0x00000002;
    private const uint SHTDN_REASON_FLAG_PLANNED = 0x80000000;

    /// <summary>
    /// OpenProcessToken asks for both rights, which AdjustTokenPrivileges needs.
    /// </summary>
    private const uint TOKEN_ADJUST_PRIVILEGES = 0x0020;
    private const uint TOKEN_QUERY = 0x0008;
    private const uint SE_PRIVILEGE_ENABLED = 0x00000002;
    private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

    private readonly IRegistry registry;

    public WindowsRestartHelper(IRegistry registry)
    {
        this.registry = registry;
    }

    /// <summary>
    /// True when component servicing or Windows Update waits for a restart, or files are queued
    /// to be renamed at the next start.
    /// </summary>
    public bool IsWindowsRestartPending()
    {
        // The first marker found returns true at once, so the later keys are not opened.
        IRegistryKey localMachine = registry.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);

        using (IRegistryKey? servicing = localMachine.OpenSubKey(ComponentBasedServicingRebootPendingKey))
        {
            if (servicing != null)
            {
                return true;
            }
        }

        using (IRegistryKey? windowsUpdate = localMachine.OpenSubKey(WindowsUpdateRebootRequiredKey))
        {
            if (windowsUpdate != null)
            {
                return true;
            }
        }

        using IRegistryKey? sessionManager = localMachine.OpenSubKey(SessionManagerKey);
        // Only the value's name is checked, so an empty value still counts as a pending restart.
        return sessionManager != null && sessionManager.GetValueNames().Contains(PendingFileRenameOperationsValue);
    }

    /// <summary>
    /// Suspend and Hibernate put the machine to sleep; the other options go to ExitWindowsEx.
    /// Throws a Win32Exception when Windows refuses.
    /// </summary>
    public void ExitWindows(RestartOptions restartOptions, bool force)
    {
        EnableShutdownPrivilege();

        // The enum value itself becomes the ExitWindowsEx flags, so those options must carry the
        // native flag values. For example, with force true the flags are that value OR 0x4.
        bool succeeded = restartOptions switch
        {
            RestartOptions.Suspend => SetSuspendState(false, force, false),
            RestartOptions.Hibernate => SetSuspendState(true, force, false),
            _ => ExitWindowsEx((uint)restartOptions | (force ? EWX_FORCE : 0),
                               SHTDN_REASON_MAJOR_APPLICATION | SHTDN_REASON_MINOR_INSTALLATION | SHTDN_REASON_FLAG_PLANNED)
        };

        // GetLastWin32Error holds the native error because both imports set SetLastError = true.
        if (!succeeded)
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }

    /// <summary>
    /// A process may shut Windows down only with the shutdown privilege enabled in its token.
    /// </summary>
    private static void EnableShutdownPrivilege()
    {
        // A failure here throws before any shutdown is tried.
        if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out IntPtr token))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        try
        {
            // PrivilegeCount of 1 matches the single Luid and Attributes pair the struct holds.
            var privileges = new TOKEN_PRIVILEGES { PrivilegeCount = 1, Attributes = SE_PRIVILEGE_ENABLED };
            // The lookup writes the LUID straight into the struct; a null system name looks it up
            // on the local machine. With bufferLength 0 and null pointers, the previous state is
            // not returned.
            if (!LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, out privileges.Luid)
                || !AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
        finally
        {
            // The token handle is closed whether the privilege was enabled or an exception was
            // thrown.
            CloseHandle(token);
        }
    }

    /// <summary>
    /// Pack = 1 keeps the fields at offsets 0, 4 and 12, 16 bytes in all; without it the long would
    /// be aligned to 8 and the layout would not match the native structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct TOKEN_PRIVILEGES
    {
        public uint PrivilegeCount;
        public long Luid;
        public uint Attributes;
    }

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

    [DllImport("powrprof.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);

    /// <summary>
    /// Returns a pseudo-handle, so it is not closed after use.
    /// </summary>
    [DllImport("kernel32.dll")]
    private static extern IntPtr GetCurrentProcess();

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool CloseHandle(IntPtr hObject);

    [DllImport("advapi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool LookupPrivilegeValue(string? systemName, string name, out long luid);

    [DllImport("advapi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, [MarshalAs(UnmanagedType.Bool)] bool disableAllPrivileges,
                                                     ref TOKEN_PRIVILEGES newState, uint bufferLength, IntPtr previousState, IntPtr returnLength);
}
