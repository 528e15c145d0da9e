using System;
using System.Collections.Generic;
using System.ComponentModel;

using Zenlelio.Licensing.Data.TransferObjects;
using Zenlelio.Licensing.EnforcementNet.ManagedContainer;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

namespace Zenlelio.Licensing.EnforcementNet.SignedMessages;

/// <summary>
/// The NativeActivationRequestBuilder is used to create an activation request via the LicenseEnforcement native dll.
/// </summary>
internal class NativeActivationRequestBuilder
{
  private readonly IntPtr _ActivationRequestHandle;

  /// <summary>
  /// Initializes a new instance of the <see cref="NativeActivationRequestBuilder"/> class.
  /// </summary>
  /// <exception cref="Exceptions.ZenlelioLicensingException"></exception>
  public NativeActivationRequestBuilder()
  {
    // The handle starts at zero so the finalizer skips the free when native creation fails and the
    // constructor throws.
    _ActivationRequestHandle = IntPtr.Zero;
    LicenseEnforcementLibrary.CheckLeError(
        LicenseEnforcementPINVOKE.LeCreateActivationRequestHandle(out _ActivationRequestHandle));
  }

  /// <summary>
  /// Frees the native request handle when the builder is collected; there is no Dispose, so release
  /// waits on garbage collection.
  /// </summary>
  ~NativeActivationRequestBuilder()
  {
    if (_ActivationRequestHandle != IntPtr.Zero)
    {
      _ = LicenseEnforcementPINVOKE.LeFreeActivationRequest(_ActivationRequestHandle);
    }
  }


  /// <summary>
  /// Adds the item ids.
  /// </summary>
  /// <param name="itemIdWithQuantity">The item identifier with quantity.</param>
  internal NativeActivationRequestBuilder AddItemIds(IEnumerable<(string itemId, uint quantity)> itemIdWithQuantity)
  {
    // Each item is sent to the native request in enumeration order; an empty sequence adds nothing
    // and is not rejected here.
    foreach (var (itemId, quantity) in itemIdWithQuantity)
    {
      // The UTF-8 copy must outlive the native call, so it is held in a local until the call
      // returns.
      var nativeItemId = new NativeUtf8String(itemId);
      LicenseEnforcementLibrary.CheckLeError(
          LicenseEnforcementPINVOKE.LeActivationRequestAddItemId(
              _ActivationRequestHandle,
              nativeItemId.Data,
              quantity));
    }

    return this;
  }

  /// <summary>
  /// Sets the locking criterion.
  /// </summary>
  /// <param name="criterion">The criterion.</param>
  /// <param name="customValue">The custom value.</param>
  /// <exception cref="System.ComponentModel.InvalidEnumArgumentException">Invalid locking criterion</exception>
  /// <exception cref="Exceptions.ZenlelioLicensingEnforcementNetException"></exception>
  internal NativeActivationRequestBuilder SetLockingCriterion(LockingCriterion criterion, string customValue)
  {
    ApiResult result;

    // Only the fingerprint or the custom value is set on the request; customValue is ignored for
    // the fingerprint case.
    switch (criterion)
    {
      case LockingCriterion.MachineFingerprint:
        // The fingerprint is read from the native library at build time, so it reflects the
        // current machine.
        var nativeFingerprint = new NativeUtf8String(LicenseEnforcementLibrary.GetFingerprint());
        result = LicenseEnforcementPINVOKE.LeActivationRequestSetFingerPrint(
            _ActivationRequestHandle,
            nativeFingerprint.Data);

        break;
      case LockingCriterion.CustomValue:
        var nativeCustomValue = new NativeUtf8String(customValue);
        result = LicenseEnforcementPINVOKE.LeActivationRequestSetCustomValue(
            _ActivationRequestHandle,
            nativeCustomValue.Data);

        break;
      default:
        // Any other enum value, including an undefined cast, is refused before touching the native
        // handle.
        throw new InvalidEnumArgumentException("Invalid locking criterion");
    }

    // One check covers both branches, since each assigns result.
    LicenseEnforcementLibrary.CheckLeError(result);

    return this;
  }

  /// <summary>
  /// Sets the name of the device.
  /// </summary>
  /// <param name="deviceName">Name of the device.</param>
  /// <exception cref="Exceptions.ZenlelioLicensingEnforcementNetException"></exception>
  internal NativeActivationRequestBuilder SetDeviceName(string deviceName)
  {
    var nativeDeviceName = new NativeUtf8String(deviceName);
    LicenseEnforcementLibrary.CheckLeError(
        LicenseEnforcementPINVOKE.LeActivationRequestSetDevice(_ActivationRequestHandle, nativeDeviceName.Data));

    return this;
  }

  /// <summary>
  /// Sets the FNP request.
  /// </summary>
  /// <param name="fnpRequest">The FNP request.</param>
  internal NativeActivationRequestBuilder SetFnpRequest(string fnpRequest)
  {
    var nativeFnpRequest = new NativeUtf8String(fnpRequest);
    LicenseEnforcementLibrary.CheckLeError(
        LicenseEnforcementPINVOKE.LeActivationRequestSetFnpRequest(
            _ActivationRequestHandle,
            nativeFnpRequest.Data));

    return this;
  }

  /// <summary>
  /// Builds this instance.
  /// </summary>
  /// <exception cref="Exceptions.ZenlelioLicensingEnforcementNetException"></exception>
  internal SignedMessage Build()
  {
    // The native call fills this container with data and signature; a failure throws before the
    // empty message can be returned.
    var nativeSignedMessage = new NativeSignedMessage();

    LicenseEnforcementLibrary.CheckLeError(
        LicenseEnforcementPINVOKE.LeCreateSignedActivationRequest(_ActivationRequestHandle, nativeSignedMessage.Native));

    return nativeSignedMessage.SignedMessage;
  }
}
