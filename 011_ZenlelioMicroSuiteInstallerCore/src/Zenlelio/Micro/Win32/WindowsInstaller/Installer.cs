using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Win32.WindowsInstaller
{
    /// <summary>
    /// Routes the messages of Windows Installer (msi.dll) to a managed handler.
    /// </summary>
    public static class Installer
    {
        /// <summary>
        /// Keeps every native handler delegate alive while msi.dll holds its function pointer.
        /// </summary>
        private static readonly IList ExternalUIHandlers = ArrayList.Synchronized(new ArrayList());

        private delegate int NativeExternalUIHandler(IntPtr context, int messageType, [MarshalAs(UnmanagedType.LPWStr)] string message);

        /// <summary>
        /// Installs the handler for the message kinds in the filter; returns the handler it
        /// replaces, or null when that one was not installed through this method.
        /// </summary>
        public static ExternalUIHandler SetExternalUI(ExternalUIHandler uiHandler, InstallLogModes messageFilter)
        {
            var nativeHandler = new NativeExternalUIHandler(new ExternalUIProxy(uiHandler).ProxyHandler);
            ExternalUIHandlers.Add(nativeHandler);

            NativeExternalUIHandler previous = MsiSetExternalUI(nativeHandler, (uint)messageFilter, IntPtr.Zero);
            if (previous?.Target is not ExternalUIProxy proxy)
            {
                return null;
            }

            ExternalUIHandlers.Remove(previous);
            return proxy.Handler;
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern NativeExternalUIHandler MsiSetExternalUI(
            [MarshalAs(UnmanagedType.FunctionPtr)] NativeExternalUIHandler puiHandler,
            uint dwMessageFilter,
            IntPtr pvContext);

        private class ExternalUIProxy
        {
            internal ExternalUIProxy(ExternalUIHandler handler)
            {
                Handler = handler;
            }

            public ExternalUIHandler Handler { get; }

            /// <summary>
            /// Called from msi.dll: splits the message type into kind, buttons, icon and default
            /// button. No exception may cross into native code, so a failure returns
            /// MessageResult.Error.
            /// </summary>
            public int ProxyHandler(IntPtr context, int messageType, [MarshalAs(UnmanagedType.LPWStr)] string message)
            {
                try
                {
                    var kind = (InstallMessage)(messageType & 0x7F000000);
                    var buttons = (MessageButtons)(messageType & 0x0000000F);
                    var icon = (MessageIcon)(messageType & 0x000000F0);
                    var defaultButton = (MessageDefaultButton)(messageType & 0x00000F00);

                    return (int)Handler(kind, message, buttons, icon, defaultButton);
                }
                catch (Exception)
                {
                    return (int)MessageResult.Error;
                }
            }
        }
    }

    public delegate MessageResult ExternalUIHandler(InstallMessage messageType, string message, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton);

    /// <summary>
    /// Filter bits for SetExternalUI: one bit per message kind.
    /// </summary>
    [Flags]
    public enum InstallLogModes
    {
        None = 0,
        FatalExit = 1 << 0,
        Error = 1 << 1,
        Warning = 1 << 2,
        User = 1 << 3,
        Info = 1 << 4,
        FilesInUse = 1 << 5,
        ResolveSource = 1 << 6,
        OutOfDiskSpace = 1 << 7,
        ActionStart = 1 << 8,
        ActionData = 1 << 9,
        Progress = 1 << 10,
        CommonData = 1 << 11,
        Initialize = 1 << 12,
        Terminate = 1 << 13,
        ShowDialog = 1 << 14,
        RMFilesInUse = 1 << 25,

        /// <summary>
        /// Every message kind an external user interface handles.
        /// </summary>
        ExternalUI = FatalExit | Error | Warning | User | Info | FilesInUse | ResolveSource | OutOfDiskSpace |
                     ActionStart | ActionData | Progress | CommonData | Initialize | Terminate | ShowDialog,
    }

    /// <summary>
    /// Message kinds, held in the high byte of the native message type.
    /// </summary>
    public enum InstallMessage
    {
        FatalExit = 0x00000000,
        Error = 0x01000000,
        Warning = 0x02000000,
        User = 0x03000000,
        Info = 0x04000000,
        FilesInUse = 0x05000000,
        ResolveSource = 0x06000000,
        OutOfDiskSpace = 0x07000000,
        ActionStart = 0x08000000,
        ActionData = 0x09000000,
        Progress = 0x0A000000,
        CommonData = 0x0B000000,
        Initialize = 0x0C000000,
        Terminate = 0x0D000000,
        ShowDialog = 0x0E000000,
        RMFilesInUse = 0x19000000,
    }

    /// <summary>
    /// Bits 0x0F of the native message type.
    /// </summary>
    public enum MessageButtons
    {
        OK = 0,
        OKCancel = 1,
        AbortRetryIgnore = 2,
        YesNoCancel = 3,
        YesNo = 4,
        RetryCancel = 5,
    }

    /// <summary>
    /// Bits 0xF0 of the native message type.
    /// </summary>
    public enum MessageIcon
    {
        None = 0,
        Error = 16,
        Question = 32,
        Warning = 48,
        Information = 64,
    }

    /// <summary>
    /// Bits 0xF00 of the native message type.
    /// </summary>
    public enum MessageDefaultButton
    {
        Button1 = 0,
        Button2 = 256,
        Button3 = 512,
    }

    /// <summary>
    /// The handler's answer; Error reports a failure inside the handler itself.
    /// </summary>
    public enum MessageResult
    {
        Error = -1,
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7,
    }
}
