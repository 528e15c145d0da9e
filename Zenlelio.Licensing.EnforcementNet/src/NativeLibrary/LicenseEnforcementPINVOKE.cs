/*
 * Declares the entry points of the native licence enforcement library and the structs they
 * exchange, grouped into start-up, offline activation, cloud lease and custom devices, feature
 * lists, client sessions and signed requests. Lists and requests are opaque handles that come back
 * through an out IntPtr and are passed back as IntPtr to the count, get, add and free entry points
 * of the same group. Text the native side writes arrives through a caller-supplied pointer and a
 * size. Four calls return a pointer or a length directly; all others return an ApiResult.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Licensing.EnforcementNet.NativeLibrary
{
  /// <summary>
  /// Entry points and structs of the native licence enforcement library
  /// (Zenlelio.Licensing.Enforcement.dll). Where the library is missing, every call throws
  /// DllNotFoundException.
  /// </summary>
  internal static class LicenseEnforcementPINVOKE
  {
    /// <summary>
    /// Every DllImport attribute refers to this constant, and the runtime resolves the library when
    /// the first entry point is called, not when the class loads.
    /// </summary>
    private const string LIBRARY = "Zenlelio.Licensing.Enforcement.dll";

    #region Structs

    /// <summary>
    /// The marshaller copies data as a bare address and never follows it, so it must point to
    /// unmanaged memory that stays valid for the whole call, and size tells the native side how
    /// many bytes it may use there.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct LeStringBuffer
    {
      public IntPtr data;
      public uint size;
    }

    /// <summary>
    /// Passed by value, so the native side works on a copy: bytes it writes through the three data
    /// pointers reach the caller's memory, but any size it stores in these fields is not copied
    /// back.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct LeSignedMessage
    {
      public LeStringBuffer message;
      public LeStringBuffer dataType;
      public LeStringBuffer signature;
      /// <summary>
      /// Marshalled as an ANSI char* that the marshaller allocates for the call and frees
      /// afterwards, so it carries a value in only.
      /// </summary>
      public string version;
    }

    /// <summary>
    /// LeGetFeature_C writes into a raw IntPtr, so the marshalled layout of this struct fixes how
    /// many bytes that target needs and where each field is read; adding, removing or reordering a
    /// field shifts every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct LeFeature
    {
      public string name;
      public string version;
      public string startDate;
      public string expiryDate;
      public string source;
      public string licenseMode;
      public int consumed;
      public int numLicenses;
      public string featureDisplayName;
      public string productName;
      public string productVersion;
      public string productKey;
      public string activationId;
      public string lockCriteria;
      public string entitlementId;
      /// <summary>
      /// U1 marshals the flag as one byte; without it a struct bool becomes a four-byte Win32 BOOL,
      /// which changes the struct's size.
      /// </summary>
      [MarshalAs(UnmanagedType.U1)]
      public bool isActive;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct LeClientSession
    {
      public string user;
      public string host;
      public string xDisplay;
      public string product;
      public string productVersion;
      public string feature;
      public string featureVersion;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct LeConsumeOptions
    {
      public string server;
      public int timeOutSeconds;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct LeReleaseOptions
    {
      public string server;
    }

    /// <summary>
    /// Holds no strings, hence no CharSet. With one-byte flags the layout is includeLicenseInfo at
    /// offset 0, useCachingService at 1, two padding bytes and the int at 4, eight bytes in all;
    /// with default four-byte bools it would be twelve.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LeFeatureListParameter
    {
      [MarshalAs(UnmanagedType.U1)]
      public bool includeLicenseInfo;
      [MarshalAs(UnmanagedType.U1)]
      public bool useCachingService;
      public int cachingServiceTimeoutSeconds;
    }

    #endregion

    #region Library

    /// <summary>
    /// These settings make the marshaller throw when a string argument holds a character the ANSI
    /// code page cannot represent, rather than passing a look-alike or '?'. The six delegates
    /// become native function pointers kept alive only for this call, so caller code must hold
    /// references to them as long as the library may call back.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
    public static extern ApiResult LeInitialize_C(
        LogMessageDelegate logInfo,
        LogMessageDelegate logError,
        LogMessageDelegate logDebug,
        FeatureValidationDelegate featureInvalidating,
        FeatureValidationDelegate featureInvalidated,
        FeatureValidationDelegate featureRevalidated,
        string licenseServerList,
        string customDeviceId);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeShutdown();

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeSetIntervalsForFeatureInvalidated(int intervalCount);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeSyncCloudServedLease();

    /// <summary>
    /// The same delegate lifetime rule as for LeInitialize_C applies here.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeRegisterDongleAppCallback(DongleChangeDelegate dongleChange);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeCreatePersistence();

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeLogPersistenceStatus();

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeCheckPersistenceKey();

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeCheckRedistributablePrerequisites();

    /// <summary>
    /// The size is a uint, so even BufferSize.Extreme (1048576 bytes) can be announced.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeGetErrorDescription_C(ApiResult result, IntPtr description, uint size);

    /// <summary>
    /// Declared as IntPtr, not string: a string return would make the marshaller free the native
    /// memory with CoTaskMemFree, while an IntPtr leaves ownership with the library and caller code
    /// copies the text, for example with Marshal.PtrToStringAnsi.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr LeGetSignatureVersion();

    /// <summary>
    /// Returns the length itself rather than an ApiResult, so there is no error code to inspect.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint LeGetSignatureLength();

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr LeGetVersionString();

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr LeGetLicenseFile();

    /// <summary>
    /// The size is a ushort, so at most 65535 bytes can be announced; in an unchecked cast, Huge
    /// (131072) and Extreme (1048576) both wrap to 0.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeGetFingerprint(IntPtr fingerprint, ushort size);

    /// <summary>
    /// Same ushort size limit as LeGetFingerprint.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeGetLockingCriteriaList(IntPtr criteriaList, ushort size);

    /// <summary>
    /// The signature array is pinned and passed as a pointer to its first byte with no length, so
    /// nothing on this side checks its size; jsonData must point to unmanaged memory valid for the
    /// call.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeCheckSignedMessage(IntPtr jsonData, byte[] signature);

    #endregion

    #region Offline activation and revocation

    /// <summary>
    /// The bool parameters here carry no MarshalAs, so unlike the struct fields they go out as
    /// four-byte BOOL values.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeActOfflineRevocate(
        bool networkLic, string permissionTicket, string activationId, IntPtr message, uint size);

    /// <summary>
    /// string[] becomes an array of ANSI char* pointers; count travels separately as a ushort and
    /// is not tied to the array's Length, so it has to match it, for example 3 for three tickets.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeActOfflineRevocates(
        bool networkLic, ushort count, string[] permissionTickets, string activationId, IntPtr message, uint size);

    /// <summary>
    /// Both lengths go by reference, so the native side gets their addresses and any value it
    /// stores there is what the caller sees afterwards; data and signature are two separate
    /// buffers.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeActOfflineRevocateOneStep(
        bool networkLic, string activationId, IntPtr data, ref uint dataLength, IntPtr signature, ref uint signatureLength);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeActOfflineInstallLicense(bool networkLic, string licenseFileName);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeActOfflineInstallLicenseString(bool networkLic, string license);

    #endregion

    #region Cloud served lease configuration and custom devices

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeCreateScpConfiguration(string customerId, string fingerPrintFriendlyName);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeGetScpConfiguration(
        IntPtr customerId, uint customerIdSize, IntPtr fingerPrintFriendlyName, uint fingerPrintFriendlyNameSize);

    /// <summary>
    /// As with LeInitialize_C, a device id with a character outside the ANSI code page throws
    /// during marshalling, before the native function runs.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
    public static extern ApiResult LeAddCustomDevice(string customDeviceId);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
    public static extern ApiResult LeRemoveCustomDevice(string customDeviceId);

    /// <summary>
    /// count comes back through out, written by the native side; the list itself goes into the
    /// caller's buffer of the given size.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeGetCustomDeviceList(IntPtr customDeviceList, uint size, out uint count);

    #endregion

    #region Feature lists, consume and release

    /// <summary>
    /// featureList comes back as an opaque handle that is passed to the count, get, consume and
    /// release entry points below and to LeFreeFeatureList_C.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeGetFeatureList_C(out IntPtr featureList);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeGetFeatureListWithParameter_C(out IntPtr featureList, LeFeatureListParameter parameter);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeGetInactiveFeatureList_C(out IntPtr featureList);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeGetAllFeatureList_C(out IntPtr featureList);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeGetFeatureListCount_C(IntPtr featureList, out uint count);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeGetFeature_C(IntPtr featureList, uint index, IntPtr feature);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeFreeFeatureList_C(IntPtr featureList);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeConsume_C(IntPtr featureList, string feature, string version);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeConsumeWithOptions_C(IntPtr featureList, string feature, string version, LeConsumeOptions options);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeRelease_C(IntPtr featureList, string feature, string version);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeReleaseWithOptions_C(IntPtr featureList, string feature, string version, LeReleaseOptions options);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeCommute(string feature, string version, uint duration);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeCommuteReturn(string feature, string version);

    #endregion

    #region Client sessions

    /// <summary>
    /// Client sessions follow the same handle pattern as feature lists, with
    /// LeFreeClientSessionList_C releasing the handle.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeGetClientSessionList_C(out IntPtr sessionList);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeGetClientSessionListCount_C(IntPtr sessionList, out uint count);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeGetClientSession_C(IntPtr sessionList, uint index, IntPtr session);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeCloseClientSession_C(IntPtr sessionList, uint index);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeFreeClientSessionList_C(IntPtr sessionList);

    #endregion

    #region Signed activation and upgrade requests

    /// <summary>
    /// The handle is filled by the set and add calls below, turned into a signed message by
    /// LeCreateSignedActivationRequest and released with LeFreeActivationRequest.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeCreateActivationRequestHandle(out IntPtr request);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeFreeActivationRequest(IntPtr request);

    /// <summary>
    /// The request inputs are raw IntPtr values, not strings, so caller code places the text in
    /// unmanaged memory itself and frees it after the call; quantity is a uint.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeActivationRequestAddItemId(IntPtr request, IntPtr itemId, uint quantity);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeActivationRequestSetFingerPrint(IntPtr request, IntPtr fingerprint);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeActivationRequestSetCustomValue(IntPtr request, IntPtr customValue);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeActivationRequestSetDevice(IntPtr request, IntPtr deviceName);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeActivationRequestSetFnpRequest(IntPtr request, IntPtr fnpRequest);

    /// <summary>
    /// Output reaches the caller only through the buffers that the message's pointers name.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeCreateSignedActivationRequest(IntPtr request, LeSignedMessage message);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeCreateUpgradeRequest(out IntPtr request);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeFreeUpgradeRequest(IntPtr request);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeUpgradeRequestSetDevice(IntPtr request, IntPtr deviceName);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeUpgradeRequestAddItemId(IntPtr request, IntPtr upgradeKey);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeUpgradeRequestSetFingerPrint(IntPtr request, IntPtr fingerprint);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeUpgradeRequestSetFnpRequest(IntPtr request, IntPtr fnpRequest);

    /// <summary>
    /// activation is a four-byte BOOL, like the other unattributed bool parameters.
    /// </summary>
    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeUpgradeRequestAddCustomDevice(IntPtr request, IntPtr customDevice, bool activation);

    [DllImport(LIBRARY, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern ApiResult LeCreateSignedUpgradeRequest(IntPtr request, LeSignedMessage message);

    #endregion
  }
}
