/*
 * Builds a signed upgrade request by passing the stored upgrade key, FNP request and dongle names,
 * plus this machine's name and fingerprint, through NativeUpgradeRequestBuilder;
 * CreateValidationRequest builds the same request and changes only its DataType.
 */
using System;

using Zenlelio.Licensing.Data.TransferObjects;

namespace Zenlelio.Licensing.EnforcementNet.SignedMessages;

internal class UpgradeMessage
{
  #region Members
  private readonly string _UpgradeKey;
  private readonly string _FnpTrustedStorageRequest;
  private readonly string _ActivationDongle;
  private readonly string[] _RevocationDongles;
  #endregion

  #region Constructor
  public UpgradeMessage(
      string upgradeKey,
      string fnpTrustedStorageRequest,
      string activationDongle,
      string[] revocationDongles)
  {
    _UpgradeKey = upgradeKey;
    _FnpTrustedStorageRequest = fnpTrustedStorageRequest;
    _ActivationDongle = activationDongle;
    // Null becomes an empty array because SetCustomDevices enumerates this list directly, while a
    // null or empty activation dongle is simply skipped there.
    _RevocationDongles = revocationDongles ?? Array.Empty<string>();
  }
  #endregion

  public SignedMessage CreateRequest()
  {
    return new NativeUpgradeRequestBuilder()
      .SetDevice(Environment.MachineName)
      .AddUpgradeKey(_UpgradeKey)
      .SetFingerprint()
      .SetFnpRequest(_FnpTrustedStorageRequest)
      .SetCustomDevices(_ActivationDongle, _RevocationDongles)
      .Build();
  }

  public SignedMessage CreateValidationRequest()
  {
    var message = CreateRequest();
    message.DataType = nameof(RequestType.UpgradeValidationRequest);
    return message;
  }
}
