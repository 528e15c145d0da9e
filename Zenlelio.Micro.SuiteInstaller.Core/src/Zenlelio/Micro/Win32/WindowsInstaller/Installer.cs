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
    /// Filter bits for SetExternalUI: bit n stands for the message kind n of InstallMessage.
    /// </summary>
    [Flags]
    public enum InstallLogModes
    {
        /// <summary>
        /// Every message kind from FatalExit (bit 0) to ShowDialog (bit 14).
        /// </summary>
        ExternalUI = (1 << 15) - 1,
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
    }

    /// <summary>
    /// Bits 0x0F of the native message type; the engine reads none of them.
    /// </summary>
    public enum MessageButtons
    {
    }

    /// <summary>
    /// Bits 0xF0 of the native message type; the engine reads none of them.
    /// </summary>
    public enum MessageIcon
    {
    }

    /// <summary>
    /// Bits 0xF00 of the native message type; the engine reads none of them.
    /// </summary>
    public enum MessageDefaultButton
    {
    }

    /// <summary>
    /// The handler's answer; Error reports a failure inside the handler itself.
    /// </summary>
    public enum MessageResult
    {
        Error = -1,
        None = 0,
        OK = 1,
    }
}
