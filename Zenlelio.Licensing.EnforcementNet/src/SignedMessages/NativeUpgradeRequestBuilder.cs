using System;
using System.Collections.Generic;

using Zenlelio.Licensing.Data.TransferObjects;
using Zenlelio.Licensing.EnforcementNet.ManagedContainer;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

namespace Zenlelio.Licensing.EnforcementNet.SignedMessages;

/// <summary>
/// The NativeUpgradeRequestBuilder is used to create an upgrade request via the LicenseEnforcement native dll.
/// </summary>
internal class NativeUpgradeRequestBuilder
{
  private readonly IntPtr _UpgradeRequestHandle;

  /// <summary>
  /// Initializes a new instance of the <see cref="NativeUpgradeRequestBuilder"/> class.
  /// </summary>
  /// <exception cref="Exceptions.ZenlelioLicensingException"></exception>
  public NativeUpgradeRequestBuilder()
  {
    // Zero until creation succeeds, so the finalizer never frees a handle that was not created.
    _UpgradeRequestHandle = IntPtr.Zero;
    LicenseEnforcementLibrary.CheckLeError(LicenseEnforcementPINVOKE.LeCreateUpgradeRequest(out _UpgradeRequestHandle));
  }

  /// <summary>
  /// Native memory for the upgrade request is freed only here, on finalization.
  /// </summary>
  ~NativeUpgradeRequestBuilder()
  {
    if (_UpgradeRequestHandle != IntPtr.Zero)
    {
      _ = LicenseEnforcementPINVOKE.LeFreeUpgradeRequest(_UpgradeRequestHandle);
    }
  }

  /// <summary>
  /// Sets the device.
  /// </summary>
  /// <param name="deviceName">Name of the device.</param>
  public NativeUpgradeRequestBuilder SetDevice(string deviceName)
  {
    var nativeDeviceName = new NativeUtf8String(deviceName);
    LicenseEnforcementLibrary.CheckLeError(
        LicenseEnforcementPINVOKE.LeUpgradeRequestSetDevice(
            _UpgradeRequestHandle,
            nativeDeviceName.Data));

    return this;
  }

  /// <summary>
  /// Adds the upgrade key.
  /// </summary>
  /// <param name="upgradeKey">The upgrade key.</param>
  public NativeUpgradeRequestBuilder AddUpgradeKey(string upgradeKey)
  {
    // Each call adds one more key to the request rather than replacing the previous one.
    var nativeItemId = new NativeUtf8String(upgradeKey);
    LicenseEnforcementLibrary.CheckLeError(
        LicenseEnforcementPINVOKE.LeUpgradeRequestAddItemId(_UpgradeRequestHandle, nativeItemId.Data));

    return this;
  }

  /// <summary>
  /// Sets the fingerprint.
  /// </summary>
  /// <exception cref="Exceptions.ZenlelioLicensingEnforcementNetException"></exception>
  public NativeUpgradeRequestBuilder SetFingerprint()
  {
    // The fingerprint comes from this machine at call time, not from a stored value.
    var nativeFingerprint = new NativeUtf8String(LicenseEnforcementLibrary.GetFingerprint());
    LicenseEnforcementLibrary.CheckLeError(
        LicenseEnforcementPINVOKE.LeUpgradeRequestSetFingerPrint(_UpgradeRequestHandle, nativeFingerprint.Data));

    return this;
  }

  /// <summary>
  /// Sets the FNP request.
  /// </summary>
  /// <param name="fnpRequest">The FNP request.</param>
  public NativeUpgradeRequestBuilder SetFnpRequest(string fnpRequest)
  {
    var nativeFnpRequest = new NativeUtf8String(fnpRequest);
    LicenseEnforcementLibrary.CheckLeError(
        LicenseEnforcementPINVOKE.LeUpgradeRequestSetFnpRequest(
            _UpgradeRequestHandle,
            nativeFnpRequest.Data));

    return this;
  }

  /// <summary>
  /// Sets the Custom Devices 
  /// </summary>
  /// <param name="activationCustomDevice">activation custom device</param>
  /// <param name="revocationCustomDevices">revocation custom devices</param>
  public NativeUpgradeRequestBuilder SetCustomDevices(string activationCustomDevice, IEnumerable<string> revocationCustomDevices)
  {
    // A null or empty activation device is skipped; the true flag marks the one device being
    // activated.
    if (!string.IsNullOrEmpty(activationCustomDevice))
    {
      var nativeFnpRequest = new NativeUtf8String(activationCustomDevice);
      LicenseEnforcementLibrary.CheckLeError(
          LicenseEnforcementPINVOKE.LeUpgradeRequestAddCustomDevice(
              _UpgradeRequestHandle,
              nativeFnpRequest.Data,
              true));
    }

    // Every revocation device is added with the flag false; this throws if the sequence is null,
    // so callers pass an empty one.
    foreach (var revocationCustomDevice in revocationCustomDevices)
    {
      var nativeFnpRequest = new NativeUtf8String(revocationCustomDevice);
      LicenseEnforcementLibrary.CheckLeError(
          LicenseEnforcementPINVOKE.LeUpgradeRequestAddCustomDevice(
              _UpgradeRequestHandle,
              nativeFnpRequest.Data,
              false));
    }

    return this;
  }

  /// <summary>
  /// Builds this instance.
  /// </summary>
  /// <exception cref="Exceptions.ZenlelioLicensingEnforcementNetException"></exception>
  public SignedMessage Build()
  {
    // The container receives the signed output of the native call; errors throw before it is
    // returned.
    var nativeSignedMessage = new NativeSignedMessage();

    LicenseEnforcementLibrary.CheckLeError(
        LicenseEnforcementPINVOKE.LeCreateSignedUpgradeRequest(_UpgradeRequestHandle, nativeSignedMessage.Native));

    return nativeSignedMessage.SignedMessage;
  }
}
