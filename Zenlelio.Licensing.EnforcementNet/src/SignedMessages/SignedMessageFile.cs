using System.IO;
using System.Text.Json;

using Zenlelio.Licensing.Data.Constants;
using Zenlelio.Licensing.Data.Exceptions;
using Zenlelio.Licensing.Data.TransferObjects;

namespace Zenlelio.Licensing.EnforcementNet.SignedMessages;

/// <summary>
/// Static class for SignedMessage containers
/// </summary>
internal static class SignedMessageFile
{
  /// <summary>
  /// Deserializes the signed message file to the data stored in it.
  /// </summary>
  /// <typeparam name="T">Type of the Data contained in the Signed Message</typeparam>
  /// <param name="filename">Filename of the signed message file.</param>
  /// <returns>Data in the signed message</returns>
  /// <exception cref="ZenlelioLicensingException">Deserialization failed!</exception>
  public static T Deserialize<T>(string filename)
  {
    // The file content is trusted only after GetData checks the type name and signature.
    return ReadSignedMessageFile(filename).GetData<T>();
  }

  /// <summary>
  /// Reads the signed message file.
  /// </summary>
  /// <param name="filename">The filename.</param>
  /// <returns>Signed Message</returns>
  /// <exception cref="ZenlelioLicensingException">Deserialization failed!</exception>
  private static SignedMessage ReadSignedMessageFile(string filename)
  {
    // File and JSON errors from reading propagate unchanged; only a null result becomes the
    // licensing exception.
    var message = JsonSerializer.Deserialize<SignedMessage>(File.ReadAllText(filename), JsonConstants.JsonSerializerOptions);
    return message ?? throw new ZenlelioLicensingException("Deserialization failed!", string.Empty);
  }
}
