/*
 * Wraps a native licensing layer reached through P/Invoke and exposes its handle-based calls as
 * .NET methods that throw on failure. CreateApplicationLibrary initializes the native layer first,
 * routing its info, error and debug log callbacks to an optional logger, and then opens a
 * composite-mode handle. Every later getter and setter passes that shared Handle to the native
 * code. When a native call returns the false flag, the error is read back from the handle and
 * thrown as ActivationLibraryException. Dispose closes an open handle and then runs library
 * cleanup.
 */
using System;
using System.Text;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Zenlelio.Licensing.ActivationLibrary.FlexNetCommon
{
    /// <summary>
    /// Owns at most one native handle at a time, stored in Handle; use Dispose or Shutdown to
    /// release it together with the library state.
    /// </summary>
    public class CommonLibrary : IDisposable
    {
        /// <summary>
        /// Signature of the logging callbacks handed to the native initializer; each one receives a
        /// single message string.
        /// </summary>
        public delegate void DongleLogMessageDelegate(string message);

        #region C_functions

        /// <summary>
        /// Returns an InitReturnValues code; InitializeLibrary accepts only success and
        /// alreadyLoaded.
        /// </summary>
        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern InitReturnValues CllInitializeActivationNet(
                                                     DongleLogMessageDelegate logInfoMessageDelegate,
                                                     DongleLogMessageDelegate logErrorMessageDelegate,
                                                     DongleLogMessageDelegate logDebugMessageDelegate,
                                                     DongleNotifyDelegate dongleNotify,
                                                     string runTimePath);

        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void CllShutdownNet(out nint errmsg, out nint errcode);

        /// <summary>
        /// Returns FlexTrue or FlexFalse; on failure the error comes back through the out
        /// parameter, because no handle exists yet to query.
        /// </summary>
        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern uint flxActCommonHandleOpen(out nint handle, ActivationModes mode, out ActivationError error);

        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern uint flxActCommonHandleClose(nint handle);

        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void flxActCommonLibraryCleanup();

        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void flxActCommonHandleGetError(nint handle, out ActivationError error);

        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern uint flxActCommonHandleSetRemoteServer(nint handle, string targetServer);

        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern nint flxActCommonHandleGetRemoteServer(nint handle);

        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern uint flxActCommonHandleSetCommType(nint handle, CommunicationTypes communicationType);

        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern CommunicationTypes flxActCommonHandleGetCommType(nint handle);

        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern uint flxActCommonHandleSetStatusCallback(nint handle, StatusCallback callback, nint callerData);

        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern uint flxActCommonHandleSetProxyDetails(nint handle, ulong port, string host, string userid, string password);

        /// <summary>
        /// Marked cdecl so native code can call it through a function pointer with the old and new
        /// status values and the callerData pointer given at registration.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint StatusCallback(nint userData, uint oldStatus, uint newStatus);

        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern nint flxActCommonHandleGetLastOpsErrorString(nint handle);

        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern int flxActBorrowActivate(string entitlementId, string productId, string expiration, string pszServer, StringBuilder pstFullFillId, int length, out ActivationError error);

        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern nint flxActCommonHandleGetUniqueMachineNumber(nint handle, FlxUMNTypes umnType);

        [DllImport("CommonLicensingLayerCpp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void CllGetDongleListNet(ZenlelioFnpActivationService.DongleLogMessageDelegate logInfoMessageDelegate,
                                                        ZenlelioFnpActivationService.DongleLogMessageDelegate logErrorMessageDelegate,
                                                        ZenlelioFnpActivationService.DongleLogMessageDelegate logDebugMessageDelegate,
                                                        out nint dongleCsvList,
                                                        out int dongleListSize,
                                                        out int errorCode);

        #endregion C_functions

        /// <summary>
        /// Native calls report success as 1 and failure as 0. CloseHandle treats any value other
        /// than 1 as failure, while the setters treat only 0 as failure.
        /// </summary>
        public const uint FlexTrue = 1;
        public const uint FlexFalse = 0;

        /// <summary>
        /// Zero means no handle is open; OpenHandle sets it and a successful CloseHandle resets it.
        /// </summary>
        public nint Handle { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first completed one.
        /// </summary>
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Native close and cleanup run only when disposing is true; the finalizer passes false, so
        /// it makes no native calls. The handle is closed before library cleanup. If CloseHandle
        /// throws, Cleanup is skipped and disposed stays false.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                if (Handle != IntPtr.Zero)
                    CloseHandle();
                Cleanup();
            }

            disposed = true;
        }

        #region properties
        private ILog? Logger { get; set; }

        /// <summary>
        /// The delegates are kept in properties so they stay reachable while native code may still
        /// call them; the garbage collector can reclaim a delegate whose only reference is held by
        /// native code.
        /// </summary>
        private DongleLogMessageDelegate? DongleLogInfoDelegate { get; set; }

        private DongleLogMessageDelegate? DongleLogErrorDelegate { get; set; }

        private DongleLogMessageDelegate? DongleLogDebugDelegate { get; set; }

        #endregion properties

        #region library_init

        /// <summary>
        /// Runs initialization and then opens the composite-mode handle that every handle method
        /// uses; either step throws ActivationLibraryException on failure.
        /// </summary>
        public static CommonLibrary CreateApplicationLibrary(ILog? logger, DongleNotifyDelegate? dongleNotifyCallback, DllLoadPath dllLoadPath)
        {
            CommonLibrary library = new();
            library.InitializeLibrary(logger, dongleNotifyCallback, dllLoadPath);
            library.OpenHandle(ActivationModes.composite);

            return library;
        }

        /// <summary>
        /// Same as calling Dispose on the given instance.
        /// </summary>
        public static void Shutdown(CommonLibrary? application)
        {
            application.Dispose();
        }

        /// <summary>
        /// Any exception is rethrown as ActivationLibraryException. An exception raised inside the
        /// try, including the one from the default case, is caught by the general handler and
        /// wrapped again with the same message.
        /// </summary>
        public void InitializeLibrary(ILog? logger, DongleNotifyDelegate? dongleNotifyCallback, DllLoadPath dllLoadPath)
        {
            try
            {
                Logger = logger;

                DongleLogInfoDelegate = delegate (string message) { CreateLogMessage(message, LogType.Info); };
                DongleLogErrorDelegate = delegate (string message) { CreateLogMessage(message, LogType.Error); };
                DongleLogDebugDelegate = delegate (string message) { CreateLogMessage(message, LogType.Debug); };

                // The core library's location is resolved through DllLoadPath and passed to the
                // native initializer as its runtime path.
                string dllPath = dllLoadPath.GetLibraryPath("CommonLicensingLayerCore_libFNP.dll");                

                // A DllNotFoundException here means the native layer DLL itself could not be
                // loaded; it is reported with the notFound description.
                InitReturnValues initValue = CllInitializeActivationNet(DongleLogInfoDelegate, DongleLogErrorDelegate, DongleLogDebugDelegate, dongleNotifyCallback, dllPath);
                switch (initValue)
                {
                    case InitReturnValues.success:
                    case InitReturnValues.alreadyLoaded:
                        break;
                    default:
                        {
                            // Undoes a partial initialization before throwing; the error message
                            // and code outputs are discarded.
                            CllShutdownNet(out _, out _);
                            throw new ActivationLibraryException(GetDescriptionForEnum(initValue));
                        }
                }
            }
            catch (DllNotFoundException dllNotFoundException)
            {
                throw new ActivationLibraryException(GetDescriptionForEnum(InitReturnValues.notFound), dllNotFoundException);
            }
            catch (Exception ex)
            {
                throw new ActivationLibraryException(ex.Message, ex);
            }
        }

        #endregion library_init

        #region handle

        /// <summary>
        /// Handle is assigned only after a successful open, so a failed open leaves the previous
        /// value in place.
        /// </summary>
        public void OpenHandle(ActivationModes activationMode)
        {
            ActivationError activationErrData;
            uint ret =  flxActCommonHandleOpen(out nint outHandle, activationMode, out activationErrData);
            if (ret == CommonLibrary.FlexFalse)
            {
                throw new ActivationLibraryException(activationErrData);
            }

            Handle = outHandle;
        }

        public void CloseHandle()
        {
            // On failure the error is read from the same handle, and Handle keeps its non-zero
            // value.
            uint retValue = flxActCommonHandleClose(Handle);
            if (retValue != FlexTrue)
            {
                ActivationError last_error;
                flxActCommonHandleGetError(Handle, out last_error);
                throw new ActivationLibraryException(last_error);
            }

            Handle = IntPtr.Zero;
        }

        /// <summary>
        /// Releases global native library state; Dispose calls it after closing the handle.
        /// </summary>
        public void Cleanup()
        {
            flxActCommonLibraryCleanup();
        }

        /// <summary>
        /// Reads the error state recorded on the current handle; the setters use this to build
        /// their exceptions.
        /// </summary>
        public ActivationError GetLastError()
        {
            ActivationError last_error;
            flxActCommonHandleGetError(Handle, out last_error);

            return last_error;
        }

        /// <summary>
        /// PtrToStringAnsi copies the native string into a managed one and returns null when the
        /// native pointer is zero.
        /// </summary>
        public string GetLastOperationsErrorDescription()
        {
            return Marshal.PtrToStringAnsi(flxActCommonHandleGetLastOpsErrorString(Handle));
        }

        /// <summary>
        /// Returns the DescriptionAttribute text of an enum member, its name when it has none, or
        /// "Unknown Error" when no field matches. For example, an undefined value such as
        /// (InitReturnValues)99 gives ToString() "99", no field has that name, and the result is
        /// "Unknown Error".
        /// </summary>
        public static string GetDescriptionForEnum(Enum value)
        {
            System.Reflection.FieldInfo fi = value.GetType().GetField(value.ToString());
            if (fi == null)
                return "Unknown Error";

            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
                return value.ToString();

            return attributes[0].Description;
        }

        /// <summary>
        /// The server string is passed to the native handle as is; failure details come from
        /// GetLastError.
        /// </summary>
        public void SetActivationServer(string serverAddress)
        {
            uint retValue = flxActCommonHandleSetRemoteServer(Handle, serverAddress);
            if (retValue == CommonLibrary.FlexFalse)
            {
                throw new ActivationLibraryException(GetLastError());
            }
        }

        public string GetActivationServer()
        {
            return Marshal.PtrToStringAnsi(flxActCommonHandleGetRemoteServer(Handle));
        }

        /// <summary>
        /// Stores the communication type on the handle; GetCommunicationType reads it back.
        /// </summary>
        public void SetCommunicationType(CommunicationTypes communicationType)
        {
            uint retValue = flxActCommonHandleSetCommType(Handle, communicationType);
            if (retValue == FlexFalse)
            {
                throw new ActivationLibraryException(GetLastError());
            }
        }

        public CommunicationTypes GetCommunicationType()
        {
            return flxActCommonHandleGetCommType(Handle);
        }

        /// <summary>
        /// The callback is passed to native code without being stored here.
        /// </summary>
        public void SetStatusCallback(StatusCallback callback, IntPtr callerData)
        {
            uint retValue = flxActCommonHandleSetStatusCallback(Handle, callback, callerData);
            if (retValue == FlexFalse)
            {
                throw new ActivationLibraryException(GetLastError());
            }
        }

        /// <summary>
        /// The int port is cast to the unsigned 64-bit type that the native signature takes.
        /// </summary>
        public void SetProxy(string host, int port, string userName, string password)
        {
            uint retValue = flxActCommonHandleSetProxyDetails(Handle, (ulong)port, host, userName, password);
            if (retValue == FlexFalse)
            {
                throw new ActivationLibraryException(GetLastError());
            }
        }

        /// <summary>
        /// Reads the product name from the entry assembly, which can be null when managed code is
        /// hosted from unmanaged code. Returns an empty string if there is no entry assembly or no
        /// product attribute.
        /// </summary>
        public static string ProductName()
        {
            Assembly? assy = Assembly.GetEntryAssembly();
            if (assy == null)
                return String.Empty;

            object[] attributes = assy.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
            if ((attributes == null) || (attributes.Length == 0))
                return String.Empty;

            return ((AssemblyProductAttribute)attributes[0]).Product;
        }

        /// <summary>
        /// Unlike ProductName, reads from the assembly containing this code rather than from the
        /// entry assembly.
        /// </summary>
        public static string CompanyName()
        {
            Assembly? assy = Assembly.GetExecutingAssembly();
            if (assy == null)
                return String.Empty;

            object[] attributes = assy.GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), false);
            if ((attributes == null) || (attributes.Length == 0))
                return String.Empty;

            return ((AssemblyCompanyAttribute)attributes[0]).Company;
        }

        /// <summary>
        /// Asks the handle for the machine number of the requested type and copies it as an ANSI
        /// string.
        /// </summary>
        public string GetUMN(FlxUMNTypes umnType)
        {
            string umn = Marshal.PtrToStringAnsi(flxActCommonHandleGetUniqueMachineNumber(Handle, umnType));
            return umn;
        }

        /// <summary>
        /// Messages from the native layer are dropped when no logger was given.
        /// </summary>
        private void CreateLogMessage(string message, LogType logType)
        {
            if (Logger != null)
            {
                Logger.LogMessage(message, logType);
            }
        }

        #endregion handle

        #region shutdown

        //------------------------------------------------------------------------------
        // Finalizer
        //------------------------------------------------------------------------------
        ~CommonLibrary()
        {
            // Passes false, so the finalizer only sets the disposed flag and leaves the native
            // handle and library state untouched.
            Dispose(false);
        }

        #endregion shutdown
    }
}
