using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace Zenlelio.Micro.Setup.WindowsInstaller
{
    /// <summary>
    /// This class encapsulates all Win32 MSI installer-related methods. 
    /// </summary>
    /// <remarks></remarks>
    internal static class Installer
    {
        /// <summary>
        /// Windows error codes from msi.dll: 259 ends an enumeration, 234 means the buffer was too
        /// small.
        /// </summary>
        private const int ERROR_NO_MORE_ITEMS = 259;

        private const uint ERROR_MORE_DATA = 234;

        /// <summary>
        /// Enumarate all msi Products associated with a given upgrade code
        /// </summary>
        /// <param name="upgradeCode"></param>
        /// <returns></returns>
        public static IEnumerable<string> EnumRelatedProducts(string upgradeCode)
        {
            // A product code is a braced GUID of 38 characters, so 40 leaves room for the
            // terminating null.
            var prodInfoBuf = new StringBuilder(40);
            uint iProductIndex = 0;
            while (true)
            {
                // Lazy iterator: each step makes one native call with the next index. Errors
                // surface as Win32Exception during enumeration, not at the call. FirstOrDefault
                // and Any stop after one call.
                var result = MsiEnumRelatedProducts(upgradeCode, 0, iProductIndex, prodInfoBuf);
                switch (result)
                {
                    case 0:
                        yield return prodInfoBuf.ToString();
                        iProductIndex++;
                        continue;
                    case ERROR_NO_MORE_ITEMS:
                        yield break;
                    default:
                        throw new Win32Exception(result);
                }
            }
        }
        /// <summary>
        /// Get msi product info for a given msi product code and for a give property. 
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static string GetProductInfo(string productCode, string propertyName)
        {
            // Sizes are in characters.
            var buf = new StringBuilder(256);
            var size = buf.Capacity;
            var result = MsiGetProductInfo(productCode, propertyName, buf, ref size);
            // size now holds the needed length without the terminating null, hence the +1 before
            // retrying.
            if (result == ERROR_MORE_DATA)
            {
                buf.Capacity = size = size + 1;
                result = MsiGetProductInfo(productCode, propertyName, buf, ref size);
            }

            // Any other failure, such as an unknown product or property, yields null.
            if (result != 0)
            {
                return null;
            }
            return buf.ToString();
        }

        /// <summary>
        /// Roots every native handler delegate so the garbage collector cannot reclaim it while
        /// msi.dll holds its function pointer.
        /// </summary>
        private static readonly IList ExternalUIHandlers = ArrayList.Synchronized(new ArrayList());


        /// <summary>
        /// Filter bits for MsiSetExternalUI: each bit is 1 shifted by a message kind's high byte.
        /// Example: Error 0x01000000 maps to 1 &lt;&lt; 1, RMFilesInUse 0x19000000 to 1 &lt;&lt;
        /// 25.
        /// </summary>
        [Flags]
        public enum InstallLogModes
        {
            None = 0,
            FatalExit = 1 << 0, // Out of memory or fatal error

            Error = 1 << 1, // Error

            Warning = 1 << 2, // Warning (non-fatal)

            User = 1 << 3, // User request

            Info = 1 << 4, // Informational messages

            ResolveSource = 1 << 6, // Source resolution

            OutOfDiskSpace = 1 << 7, // Out of disk space

            ActionStart = 1 << 8, // Action starts

            ActionData = 1 << 9, // Data for actions

            CommonData = 1 << 11, //Foreign messages

            PropertyDump = 1 << 10, // Logs the property values

            Verbose = 1 << 12, // Verbose output

            ExtraDebug = 1 << 13, // Extra debugging information

            LogOnlyOnError = 1 << 14, // Log when an error occurs

            Progress = 1 << 10, // Progress bar information.

            Initialize = 1 << 12, // Fresh start of the installer.

            Terminate = 1 << 13, // Stop.

            ShowDialog = 1 << 14, // Show a dialog.

            FilesInUse = 1 << 5, // Show file in use data

            RMFilesInUse = 1 << 25, // Restart Manager file in use info

        }

        /// <summary>
        /// Message kinds sit in the high byte of the native messageType; the lower bits carry
        /// buttons, icon and default button.
        /// </summary>
        public enum InstallMessage
        {

            FatalExit = 0x00000000, // premature termination, possibly fatal OOM

            Error = 0x01000000, // formatted error message, MessageBox( MB_ICONERROR | MB_ABORTRETRYIGNORE )

            Warning = 0x02000000, // formatted warning message,MessageBox( MB_ICONWARNING | MB_CANCELTRYCONTINUE )

            User = 0x03000000, // user request message, no message box

            Info = 0x04000000, // informative message, no message box MessageBox( MB_ICONINFORMATION | MB_OK )

            FilesInUse = 0x05000000, // List of files in use that need to be replaced,
                                     // only valid in embedded scenarios which pass in this
                                     // message type and a record with this message type set in Select Table

            ResolveSource = 0x06000000, // Resolve source including client media

            OutOfDiskSpace = 0x07000000, // Insufficient disk space, MessageBox( MB_ABORTRETRYIGNORE )

            ActionStart = 0x08000000, // started. Informative, no message box: MessageBox( MB_ICONINFORMATION | MB_OK )

            ActionData = 0x09000000, // data associated with actionstart no message box

            Progress = 0x0A000000, // progress gauge info, MessageBox( MB_OKCANCEL )

            CommonData = 0x0B000000, // AttributeData

            Initialize = 0x0C000000, // progress initialize , progress parameters no MessageBox

            Terminate = 0x0D000000, // progress done , disable progress bar, no MessageBox

            ShowDialog = 0x0E000000, // show a dialog, parameter is dialog index, no MessageBox


            RMFilesInUse = 0x19000000, // Files in use by Sessions using the Restart Manager API

            // Start of ui messages that can be set with InstallUISequence or AdminUISequence and Dialogs
            InstallStart = 0x1A000000, // sent prior to UI sequence. Record Data: 1 = Log file presence, 2 = Package source type, 3 = package code

            InstallEnd = 0x1B000000, // sent when UI sequence is complete, before action execution
        }
        /// <summary>
        /// One UI level (0 to 5) may be ORed with the flags from 0x20 upward; Basic is 2 | 1 = 3.
        /// </summary>
        [Flags]
        public enum InstallUIOptions
        {
            NoChange = 0,
            Default = 1, // Default UI level
            Silent = 2, // Completely silent installation
            Basic = Silent | 0x1, // Simple progress and error handling
            Reduced = 4, // Reduced UI with no modal dialog boxes
            Full = 5, // Full UI

            // Flag setting (these can be ORed into the previous setting)
            HideCancel = 0x20, // Hide the Cancel button on the basic UI level
            ProgressOnly = 0x40, // Show only progress dialogs on the basic UI level
            EndDialog = 0x80, // Display a dialog box indicating success or failure when the install is complete
            SourceResolutionOnly = 0x100, // Show only dialogs that prompt for source resolution, such as the CD insert disk prompt, on the Basic UI level
            UacOnly = 0x200, // Only display the UAC dialog at basic UI level
        }
        /// <summary>
        /// Taken from bits 0x0F of the native messageType.
        /// </summary>
        public enum MessageButtons
        {
            OK = 0, // OK
            OKCancel = 1, // OK, Cancel
            AbortRetryIgnore = 2, // Abort, Retry, Ignore
            YesNoCancel = 3, // Yes, No, Cancel
            YesNo = 4, // Yes, No
            RetryCancel = 5, // Retry, Cancel
        }

        /// <summary>
        /// Taken from bits 0xF00 of the native messageType.
        /// </summary>
        public enum MessageDefaultButton
        {
            Button1 = 0, // First button is default
            Button2 = 256, // Second button is default
            Button3 = 512, // Third button is default
        }

        /// <summary>
        /// Taken from bits 0xF0; several names share one value.
        /// </summary>
        public enum MessageIcon
        {
            None = 0,
            Error = 16, //  Stop
            Hand = 16, //  Stop
            Stop = 16, //  Stop
            Question = 32, //  Question
            Exclamation = 48, //  Warning
            Warning = 48, //  Warning
            Asterisk = 64, //  Information
            Information = 64, //  Information
        }

        /// <summary>
        /// Error (-1) reports a failure inside the handler itself.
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
        /// <summary>
        /// ProxyHandler splits the native messageType into these arguments.
        /// </summary>
        public delegate MessageResult ExternalUIHandler(InstallMessage messageType, string message, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton);

        private delegate int NativeExternalUIHandler(IntPtr context, int messageType, [MarshalAs(UnmanagedType.LPWStr)] string message);

        /// <summary>
        /// dwReserved must be zero and the buffer must hold at least 39 characters.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiEnumRelatedProducts(
            string upgradeCode,
            uint dwReserved, // reserved, must be zero
            uint iProductIndex, // index of related product
            StringBuilder lpProductBuf); // returned GUID of related product

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiGetProductInfo(
            string szProduct, // product code
            string szProperty, // property name
            StringBuilder lpValueBuf, // pointer to the buffer to receive the value
            ref int pcchValueBuf); // in/out buffer character count
        /// <summary>
        /// Returns a Windows error code; 0 means success.
        /// </summary>
        public static uint InstallProduct(string packagePath, string commandLine)
        {
            return MsiInstallProduct(packagePath, commandLine);
        }

        /// <summary>
        /// Returns the previous managed handler, or null if the previous one was not installed
        /// through this method.
        /// </summary>
        public static ExternalUIHandler SetExternalUI(ExternalUIHandler uiHandler, InstallLogModes messageFilter)
        {
            var nativeHandler = new NativeExternalUIHandler(new ExternalUIProxy(uiHandler).ProxyHandler);
            // Rooted before the native call, so the delegate is alive from the moment msi.dll may
            // invoke it.
            ExternalUIHandlers.Add(nativeHandler);

            var previous = MsiSetExternalUI(nativeHandler, (uint)messageFilter, IntPtr.Zero);
            var proxy = previous?.Target as ExternalUIProxy;
            if (null == proxy)
            {
                return null;
            }

            // The replaced delegate is no longer called natively, so its root can be dropped.
            ExternalUIHandlers.Remove(previous);
            return proxy.Handler;
        }

        /// <summary>
        /// Returns the previous UI level.
        /// </summary>
        public static InstallUIOptions SetInternalUI(InstallUIOptions uiOptions)
        {
            return (InstallUIOptions)MsiSetInternalUI((uint)uiOptions, IntPtr.Zero);
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiInstallProduct(
            string szPackagePath,
            string szCommandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern NativeExternalUIHandler MsiSetExternalUI(
            [MarshalAs(UnmanagedType.FunctionPtr)] NativeExternalUIHandler puiHandler,
            uint dwMessageFilter, IntPtr pvContext);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiSetInternalUI(
            uint dwUILevel,
            IntPtr phWnd);

        private class ExternalUIProxy
        {
            internal ExternalUIProxy(ExternalUIHandler handler)
            {
                Handler = handler;
            }

            public ExternalUIHandler Handler { get; }

            /// <summary>
            /// Called from msi.dll. No exception may cross back into native code, so any failure
            /// returns -1, MessageResult.Error.
            /// </summary>
            public int ProxyHandler(IntPtr contextPtr, int messageType,
                [MarshalAs(UnmanagedType.LPWStr)] string message)
            {
                try
                {
                    // Example: 0x01000022 splits into Error, AbortRetryIgnore (2), Question (0x20)
                    // and Button1 (0).
                    var installMessage = (InstallMessage)(messageType & 0x7F000000);
                    var buttons = (MessageButtons)(messageType & 0x0000000F);
                    var icon = (MessageIcon)(messageType & 0x000000F0);
                    var defaultButton = (MessageDefaultButton)(messageType & 0x00000F00);

                    return (int)Handler(installMessage, message, buttons, icon, defaultButton);
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }
    }
}
