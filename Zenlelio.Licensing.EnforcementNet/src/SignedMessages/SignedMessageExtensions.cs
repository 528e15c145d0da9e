using System;
using System.Text.Json;

using Zenlelio.Licensing.Data.Constants;
using Zenlelio.Licensing.Data.Exceptions;
using Zenlelio.Licensing.Data.TransferObjects;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

namespace Zenlelio.Licensing.EnforcementNet.SignedMessages;

/// <summary>
/// Extension methods for the SignedMessage Class
/// </summary>
internal static class SignedMessageExtensions
{
  /// <summary>
  /// Retrieves the data object from the SignedMessage and verifies the signature.
  /// </summary>
  /// <typeparam name="T">Type of the contained object</typeparam>
  /// <param name="message">this SignedMessage object</param>
  /// <returns>the contained object of type T</returns>
  /// <exception cref="ZenlelioLicensingException">Wrong Data type, deserialization or verification of the signature failed</exception>
  public static T GetData<T>(this SignedMessage message)
  {
    // The type name must match exactly, so a message for another type is refused before its
    // signature is checked.
    if (message.DataType != typeof(T).Name)
    {
      throw new ZenlelioLicensingException("Wrong Data Type of the SignedMessage", string.Empty);
    }

    // The signature is checked before deserializing, so unverified data is never turned into an
    // object.
    LicenseEnforcementLibrary.CheckSignedMessage(message);

    var data = JsonSerializer.Deserialize<T>(message.Data, JsonConstants.JsonSerializerOptions);

    // A JSON literal null deserializes to null and is reported as a failure instead of being
    // returned.
    return data is null
        ? throw new ZenlelioLicensingException("Deserialization failed!", string.Empty)
        : data;
  }

  public static string Serialize(this SignedMessage message) => JsonSerializer.Serialize(message, JsonConstants.JsonSerializerOptions);
}
