using System;
using System.Reflection;
using System.Runtime.InteropServices;

using Zenlelio.Licensing.Data.TransferObjects;
using Zenlelio.Licensing.EnforcementNet.Exceptions;
using Zenlelio.Licensing.EnforcementNet.ManagedContainer;

namespace Zenlelio.Licensing.EnforcementNet.NativeLibrary
{
  internal static class LicenseEnforcementLibrary
  {
    #region Types

    public delegate ApiResult RequestFeatureList(out IntPtr message);

    #endregion

    #region Fields

    /// <summary>
    /// Time of the last successful cloud lease sync; null until the first one, which allows the
    /// first call at once.
    /// </summary>
    private static DateTime? _LastScpUpdate;
    /// <summary>
    ///  Keep a reference of the callback to prevent garbage collection
    ///  from collecting the delegate.
    /// </summary> 
    private static DongleChangeDelegate? _DongleChangeDelegate;

    #endregion

    #region Properties

    internal static LogMessageDelegate? LogInfo { get; set; }

    internal static LogMessageDelegate? LogError { get; set; }

    internal static LogMessageDelegate? LogDebug { get; set; }

    internal static FeatureValidationDelegate? InvalidatingFeature { get; set; }

    internal static FeatureValidationDelegate? RevalidatedFeature { get; set; }

    internal static FeatureValidationDelegate? InvalidatedFeature { get; set; }
    /// <summary>
    /// Minimum gap between cloud lease syncs, enforced by SyncCloudServedLease.
    /// </summary>
    internal static TimeSpan ScpUpdateInterval { get; set; } = TimeSpan.FromSeconds(5);

    #endregion

    #region Public methods

    /// <summary>
    /// Initializes the LE.Net library with the specified parameters.
    /// </summary>
    /// <param name="logInfoMessageDelegate">The log information message delegate function.</param>
    /// <param name="logErrorMessageDelegate">The log error message delegate.</param>
    /// <param name="logDebugMessageDelegate">The log debug message delegate.</param>
    /// <param name="featureInvalidating">The feature invalidating delegate.</param>
    /// <param name="featureInvalidated">The feature invalidated delegate.</param>
    /// <param name="featureRevalidated">The feature revalidated delegate.</param>
    /// <param name="licenseServerList">The license server list.</param>
    /// <param name="customDeviceId">device id of the client</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void Initialize(
        LogMessageDelegate logInfoMessageDelegate,
        LogMessageDelegate logErrorMessageDelegate,
        LogMessageDelegate logDebugMessageDelegate,
        FeatureValidationDelegate featureInvalidating,
        FeatureValidationDelegate featureInvalidated,
        FeatureValidationDelegate featureRevalidated,
        string licenseServerList,
        string customDeviceId = "")
    {
      // The delegates are kept in static properties, which also keeps them reachable while native
      // code holds them.
      LicenseEnforcementLibrary.LogDebug = logDebugMessageDelegate;
      LicenseEnforcementLibrary.LogInfo = logInfoMessageDelegate;
      LicenseEnforcementLibrary.LogError = logErrorMessageDelegate;
      LicenseEnforcementLibrary.InvalidatingFeature = featureInvalidating;
      LicenseEnforcementLibrary.InvalidatedFeature = featureInvalidated;
      LicenseEnforcementLibrary.RevalidatedFeature = featureRevalidated;

      CheckLeError(LicenseEnforcementPINVOKE.LeInitialize_C(
          logInfoMessageDelegate,
          logErrorMessageDelegate,
          logDebugMessageDelegate,
          featureInvalidating,
          featureInvalidated,
          featureRevalidated,
          licenseServerList,
          customDeviceId));
    }

    /// <summary>
    /// Shuts down the LE.Net library. It can be initialized again via <see cref="Initialize"/>.
    /// </summary>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void Shutdown()
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeShutdown());
    }

    /// <summary>
    /// Sets the number of intervals below the feature invalidated callback should be called.
    /// </summary>
    /// <param name="intervalCount">The interval count.</param>
    public static void SetIntervalsForFeatureInvalidated(int intervalCount)
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeSetIntervalsForFeatureInvalidated(intervalCount));
    }

    /// <summary>
    /// Synchronize the cloud served lease to get the updates from the server.
    /// </summary>
    /// <exception cref="ZenlelioLicensingScpUpdateTooManyRequestsException"></exception>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void SyncCloudServedLease()
    {
      // With a 5 second interval and a last sync at 10:00:00, the next is allowed from 10:00:05;
      // earlier calls throw without reaching native code.
      var nextRequestAllowedOn = _LastScpUpdate?.Add(ScpUpdateInterval);
      var now = DateTime.Now;
      var canSyncScp = nextRequestAllowedOn is null || nextRequestAllowedOn <= now;

      if (!canSyncScp)
      {
        throw new ZenlelioLicensingScpUpdateTooManyRequestsException();
      }

      CheckLeError(LicenseEnforcementPINVOKE.LeSyncCloudServedLease());
      // The time is stored only after the sync succeeds, so a failed sync does not delay the next
      // attempt.
      _LastScpUpdate = DateTime.Now;
    }

    /// <summary>
    /// Registers the Dongle application callback, which is invoked whenever a Dongle application is plugged/removed.
    /// </summary>
    /// <param name="dongleChangeDelegate">The dongle change delegate.</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void RegisterDongleAppCallback(DongleChangeDelegate dongleChangeDelegate)
    {
      // Stored in a static field first so the delegate is not collected while the native side can
      // still call it.
      _DongleChangeDelegate = dongleChangeDelegate;
      CheckLeError(LicenseEnforcementPINVOKE.LeRegisterDongleAppCallback(_DongleChangeDelegate));
    }

    /// <summary>
    /// Creates the persistence on the device.
    /// </summary>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void CreatePersistence()
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeCreatePersistence());
    }

    /// <summary>
    /// Logs the status of the persistence of the device.
    /// </summary>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void LogPersistenceStatus()
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeLogPersistenceStatus());
    }

    public static bool CheckPersistenceKey()
    {
      // Any result other than success, including an error, gives false instead of throwing.
      return LicenseEnforcementPINVOKE.LeCheckPersistenceKey() == ApiResult.Success;
    }

    /// <summary>
    /// Offline Revocation Request with a permission ticket signature and a activation id signature
    /// </summary>
    /// <param name="networkLic">Set to true, if the license is served over network.</param>
    /// <param name="permissionTicket">Signed permission ticket</param>
    /// <param name="activationId">Activation Id of the license that should be revoked.</param>
    /// <returns>Signed Requests that should be deposited to the license server.</returns>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static string OfflineRevocate(bool networkLic, string permissionTicket, string activationId)
    {
      var message = new StringBuffer(BufferSize.Huge);
      CheckLeError(
          LicenseEnforcementPINVOKE.LeActOfflineRevocate(
              networkLic,
              permissionTicket,
              activationId,
              message.Data,
              message.Size));

      return message.ToString();
    }

    /// <summary>
    /// Offline Revocation Request with a permission ticket signature and a activation id signature
    /// </summary>
    /// <param name="networkLic">Set to true, if the license is served over network.</param>
    /// <param name="permissionTickets">Signed permission tickets for the ISold license.</param>
    /// <param name="activationId">Activation Id of the license that should be revoked.</param>
    /// <returns>Signed Requests that should be deposited to the license server.</returns>
    public static string OfflineRevocate(bool networkLic, string[] permissionTickets, string activationId)
    {
      var message = new StringBuffer(BufferSize.Huge);
      CheckLeError(
          LicenseEnforcementPINVOKE.LeActOfflineRevocates(
              networkLic,
              (ushort)permissionTickets.Length,
              permissionTickets,
              activationId,
              message.Data,
              message.Size));

      return message.ToString();
    }

    /// <summary>
    ///  Performs the "one step return process"
    /// </summary>
    /// <param name="networkLic">Set to true, if the license is served over network.</param>
    /// <param name="activationId">Activation Id of the license that should be revoked.</param>
    /// <returns>Signed Message that should be deposited to the license server.</returns>
    public static SignedMessage OfflineRevocateOneStep(bool networkLic, string activationId)
    {
      var data = new StringBuffer(BufferSize.VeryLarge);
      var signature = new StringBuffer(BufferSize.Large);
      // Passed by ref; the native call writes back the lengths it actually used.
      uint dataLength = data.Size;
      uint signatureLength = signature.Size;
      CheckLeError(
          LicenseEnforcementPINVOKE.LeActOfflineRevocateOneStep(
              networkLic,
              activationId,
              data.Data,
              ref dataLength,
              signature.Data,
              ref signatureLength));

      return new SignedMessage()
      {
        Data = data.ToString(),
        DataType = "OneStepReturnRequest",
        Signature = signature.GetBytes((ushort)signatureLength),
        SignatureVersion = GetSignatureVersion(),
        Version = $"LE.Net/{GetLeNetVersion()}"
      };
    }

    /// <summary>
    /// Offlines the install license file.
    /// </summary>
    /// <param name="networkLic">Set to true, if the license is served over network.</param>
    /// <param name="activatedLicenseFileName">Name of the received activated license file.</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void OfflineInstallLicenseFile(bool networkLic, string activatedLicenseFileName)
    {
      CheckLeError(
          LicenseEnforcementPINVOKE.LeActOfflineInstallLicense(networkLic, activatedLicenseFileName));
    }

    /// <summary>
    /// Offlines the install license string.
    /// </summary>
    /// <param name="networkLic">Set to true, if the license is served over network.</param>
    /// <param name="licenseString">The received activated license as a string.</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void OfflineInstallLicenseString(bool networkLic, string licenseString)
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeActOfflineInstallLicenseString(networkLic, licenseString));
    }

    /// <summary>
    /// Creates the scp configuration.
    /// </summary>
    /// <param name="customerId">The customer identifier.</param>
    /// <param name="fingerPrintFriendlyName">Friendly name of the finger print.</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void CreateScpConfiguration(string customerId, string fingerPrintFriendlyName)
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeCreateScpConfiguration(customerId, fingerPrintFriendlyName));
    }

    /// <summary>
    /// Gets the scp configuration.
    /// </summary>
    /// <returns>An instance of type <see cref="ScpConfiguration"/></returns>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static ScpConfiguration GetScpConfiguration()
    {
      var customerId = new StringBuffer(BufferSize.Medium);
      var fingerpintFriendlyname = new StringBuffer(BufferSize.Medium);

      var result = LicenseEnforcementPINVOKE.LeGetScpConfiguration(
          customerId.Data,
          customerId.Size,
          fingerpintFriendlyname.Data,
          fingerpintFriendlyname.Size);

      // No stored configuration is not an error; the default is returned instead.
      if (result == ApiResult.ApiErrorScpConfigurationNotAvailable)
      {
        return ScpConfiguration.Default();
      }

      CheckLeError(result);

      return new ScpConfiguration(customerId.ToString(), fingerpintFriendlyname.ToString());
    }

    /// <summary>
    /// Gets the fingerprint of the machine.
    /// </summary>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static string GetFingerprint()
    {
      // The buffer grows until the fingerprint fits; see InvokeNativeLibraryWithBuffer.
      return InvokeNativeLibraryWithBuffer(
          buffer => LicenseEnforcementPINVOKE.LeGetFingerprint(buffer.Data, buffer.Size),
          new StringBufferShort(BufferSize.Large));
    }

    /// <summary>
    /// Gets the locking code criteria list.
    /// </summary>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static string GetLockingCodeCriteriaList()
    {
      return InvokeNativeLibraryWithBuffer(
          buffer => LicenseEnforcementPINVOKE.LeGetLockingCriteriaList(buffer.Data, buffer.Size),
          new StringBufferShort(BufferSize.Medium));
    }

    /// <summary>
    /// Gets the available license feature list.
    /// </summary>
    /// <returns>All features that are licensed to run on this machine. The returned FeatureList should be disposed after usage.</returns>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static IFeatureList GetAvailableFeatureList(FeatureListParameter parameter)
    {
      // A null parameter selects the native call without options.
      if (parameter == null)
      {
        return GetFeatureList(LicenseEnforcementPINVOKE.LeGetFeatureList_C);
      }

      var nativeParam = new LicenseEnforcementPINVOKE.LeFeatureListParameter()
      {
        includeLicenseInfo = parameter.IncludeLicenseInfo,
        useCachingService = parameter.UseCachingService,
        cachingServiceTimeoutSeconds = parameter.CachingServiceTimeoutSeconds,
      };

      // The lambda captures nativeParam so it matches the RequestFeatureList signature used by
      // GetFeatureList.
      return GetFeatureList((out IntPtr message) => LicenseEnforcementPINVOKE.LeGetFeatureListWithParameter_C(out message, nativeParam));
    }

    /// <summary>
    /// Gets the inactive feature list.
    /// </summary>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static IFeatureList GetInactiveFeatureList()
    {
      return GetFeatureList(LicenseEnforcementPINVOKE.LeGetInactiveFeatureList_C);
    }

    /// <summary>
    /// Gets the all feature list.
    /// </summary>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static IFeatureList GetAllFeatureList()
    {
      return GetFeatureList(LicenseEnforcementPINVOKE.LeGetAllFeatureList_C);
    }

    /// <summary>
    /// Gets the feature.
    /// </summary>
    /// <param name="featureList">The feature list.</param>
    /// <param name="index">The index.</param>
    /// <param name="feature">The feature.</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void GetFeature(
        IntPtr featureList,
        uint index,
        IntPtr feature)
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeGetFeature_C(featureList, index, feature));
    }

    /// <summary>
    /// Consumes the feature.
    /// </summary>
    /// <param name="featureList">The feature list.</param>
    /// <param name="feature">The feature.</param>
    /// <param name="version">The version.</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void ConsumeFeature(IntPtr featureList, string feature, string version)
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeConsume_C(featureList, feature, version));
    }

    /// <summary>
    /// Consumes the feature with options.
    /// </summary>
    /// <param name="featureList">The feature list.</param>
    /// <param name="feature">The feature.</param>
    /// <param name="version">The version.</param>
    /// <param name="options">The options.</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void ConsumeFeatureWithOptions(
        IntPtr featureList,
        string feature,
        string version,
        ConsumeOptions options)
    {
      var nativeOptions = new LicenseEnforcementPINVOKE.LeConsumeOptions
      {
        server = options.Server,
        timeOutSeconds = options.TimeOutSeconds
      };

      CheckLeError(
          LicenseEnforcementPINVOKE.LeConsumeWithOptions_C(featureList, feature, version, nativeOptions));
    }

    /// <summary>
    /// Releases the feature.
    /// </summary>
    /// <param name="featureList">The feature list.</param>
    /// <param name="feature">The feature.</param>
    /// <param name="version">The version.</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void ReleaseFeature(IntPtr featureList, string feature, string version)
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeRelease_C(featureList, feature, version));
    }

    /// <summary>
    /// Releases the feature with options.
    /// </summary>
    /// <param name="featureList">The feature list.</param>
    /// <param name="feature">The feature.</param>
    /// <param name="version">The version.</param>
    /// <param name="options">The options.</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void ReleaseFeatureWithOptions(
        IntPtr featureList,
        string feature,
        string version,
        ReleaseOptions options)
    {
      var nativeOptions = new LicenseEnforcementPINVOKE.LeReleaseOptions
      {
        server = options.Server
      };

      CheckLeError(
          LicenseEnforcementPINVOKE.LeReleaseWithOptions_C(featureList, feature, version, nativeOptions));
    }

    /// <summary>
    /// Commutes the feature.
    /// </summary>
    /// <param name="feature">The feature.</param>
    /// <param name="version">The version.</param>
    /// <param name="duration">The duration.</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void CommuteFeature(string feature, string version, uint duration)
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeCommute(feature, version, duration));
    }

    /// <summary>
    /// Commutes the return feature.
    /// </summary>
    /// <param name="feature">The feature.</param>
    /// <param name="version">The version.</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void CommuteReturnFeature(string feature, string version)
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeCommuteReturn(feature, version));
    }

    /// <summary>
    /// Gets the client session list.
    /// </summary>
    /// <returns><see cref="ClientSessionList"/></returns>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static ClientSessionList GetClientSessionList()
    {
      // Two checks in sequence; if the count call fails, the session handle is not wrapped in a
      // list.
      CheckLeError(LicenseEnforcementPINVOKE.LeGetClientSessionList_C(out var sessionHandle));
      CheckLeError(LicenseEnforcementPINVOKE.LeGetClientSessionListCount_C(sessionHandle, out var sessionCount));
      // The native count is cast to int for the managed list.
      return new ClientSessionList(sessionHandle, (int)sessionCount);
    }

    /// <summary>
    /// Gets the client session.
    /// </summary>
    /// <param name="sessionHandle">The session handle.</param>
    /// <param name="index">The index.</param>
    /// <param name="session">The session.</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void GetClientSession(IntPtr sessionHandle, uint index, IntPtr session)
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeGetClientSession_C(sessionHandle, index, session));
    }

    /// <summary>
    /// Check the signature of the contained data in a signed message.
    /// </summary>
    /// <param name="activationResponse">signed message container</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void CheckSignedMessage(SignedMessage activationResponse)
    {
      var jsonData = new NativeUtf8String(activationResponse.Data);
      CheckLeError(LicenseEnforcementPINVOKE.LeCheckSignedMessage(jsonData.Data, activationResponse.Signature));
    }

    /// <summary>
    /// Closes the client session list.
    /// </summary>
    /// <param name="sessionList">The session list.</param>
    /// <param name="index">The index.</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void CloseClientSessionList(IntPtr sessionList, int index)
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeCloseClientSession_C(sessionList, (uint)index));
    }

    /// <summary>
    /// Adding a custom device "on the fly"
    /// </summary>
    public static void AddCustomDevice(string customDeviceId)
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeAddCustomDevice(customDeviceId));
    }

    /// <summary>
    /// Removing a custom device "on the fly"
    /// </summary>
    public static void RemoveCustomDevice(string customDeviceId)
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeRemoveCustomDevice(customDeviceId));
    }

    /// <summary>
    /// Gets the receiveing custom device list
    /// </summary>
    public static string[] GetCustomDeviceList()
    {
      var customDeviceList = new StringBuffer(BufferSize.Large);
      CheckLeError(LicenseEnforcementPINVOKE.LeGetCustomDeviceList(customDeviceList.Data, customDeviceList.Size, out var count));
      // A count of zero returns an empty array, as splitting an empty string would give one empty
      // element.
      if (count == 0)
      {
        return Array.Empty<string>();
      }

      // The native list is comma separated, so a device id containing a comma would be split
      // apart.
      return customDeviceList.ToString().Split(',');
    }

    /// <summary>
    /// Gets the signature version of the native library
    /// </summary>
    /// <returns>Signature version as a string</returns>
    public static string GetSignatureVersion()
    {
      return MarshalToString(LicenseEnforcementPINVOKE.LeGetSignatureVersion());
    }

    /// <summary>
    /// Gets the LE version of the lower LE library
    /// </summary>
    /// <returns>Version as a string</returns>
    public static string GetLeVersion()
    {
      return MarshalToString(LicenseEnforcementPINVOKE.LeGetVersionString());
    }

    /// <summary>
    /// Gets the LE.Net version of managed code
    /// </summary>
    /// <returns>Version as a string</returns>
    public static string GetLeNetVersion()
    {
      return Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }

    public static string GetLicenseFile()
    {
      return MarshalToString(LicenseEnforcementPINVOKE.LeGetLicenseFile());
    }

    /// <summary>
    /// Handles the result from a native function call
    /// </summary>
    /// <param name="result">Result from a native function call</param>
    /// <exception cref="ZenlelioLicensingEnforcementNetException">Contains the ResultCode as errorCode, the LeAPIErrorDescription as text and more information about the error.</exception>
    public static void CheckLeError(ApiResult result)
    {
      // Success returns at once; any other result becomes an exception carrying the native
      // description.
      if (result != ApiResult.Success)
      {
        var description = new StringBuffer(BufferSize.Medium);
        // If the description itself cannot be fetched, the raw result value is used in the text
        // instead.
        var errorDescription = LicenseEnforcementPINVOKE.LeGetErrorDescription_C(result, description.Data, description.Size)
            == ApiResult.Success
            ? description.ToString()
            : $"Unknown error {result}";

        throw new ZenlelioLicensingEnforcementNetException(result, errorDescription);
      }
    }

    /// <summary>
    /// Check Prerequisites for the redistributable part.
    /// </summary>
    /// <exception cref="ZenlelioLicensingEnforcementNetException"></exception>
    public static void CheckRedistributablePrerequisites()
    {
      CheckLeError(LicenseEnforcementPINVOKE.LeCheckRedistributablePrerequisites());
    }
    #endregion

    #region Private methods

    private static string InvokeNativeLibraryWithBuffer<T>(
        Func<StringBufferBase<T>, ApiResult> function,
        StringBufferBase<T> buffer)
        where T : struct
    {
      var result = ApiResult.Unknown;
      // Repeats until success; a buffer-size result grows the buffer and retries, and any other
      // error throws and ends the loop.
      while (result != ApiResult.Success)
      {
        result = function.Invoke(buffer);
        if (result == ApiResult.BufferSize)
        {
          buffer.Increase();
        }
        else
        {
          CheckLeError(result);
        }
      }

      return buffer.ToString();
    }

    private static string MarshalToString(IntPtr intPtr)
    {
      // A null pointer from the native side is read as an empty string.
      if (intPtr == IntPtr.Zero)
      {
        return string.Empty;
      }

      return Marshal.PtrToStringAnsi(intPtr) ?? string.Empty;
    }

    private static IFeatureList GetFeatureList(RequestFeatureList requestFeatureListFunction)
    {
      IFeatureList? featureList = null;

      try
      {
        var result = requestFeatureListFunction.Invoke(out var featureHandle);
        // The count is queried and the list wrapped even if the request failed, so the handle is
        // owned by the list before any check can throw.
        var countResult = LicenseEnforcementPINVOKE.LeGetFeatureListCount_C(featureHandle, out var featureCount);
        featureList = new FeatureList(featureHandle, (int)featureCount);

        CheckLeError(result);
        CheckLeError(countResult);

        return featureList;
      }
      catch (Data.Exceptions.ZenlelioLicensingException e)
      {
        // The partly built list is passed into the exception so its native handle can still be
        // disposed by the caller.
        throw new ZenlelioLicensingFeatureListRequestException(featureList, e);
      }
    }
    #endregion
  }
}
