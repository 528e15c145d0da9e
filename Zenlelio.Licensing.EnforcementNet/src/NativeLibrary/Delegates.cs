using System.Runtime.InteropServices;

namespace Zenlelio.Licensing.EnforcementNet.NativeLibrary
{
  /// <summary>
  /// Receives one log line of the native library.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
  public delegate void LogMessageDelegate(string message);

  /// <summary>
  /// Told the name of a feature that is invalidating, was invalidated or was revalidated.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
  public delegate void FeatureValidationDelegate(string featureName);

  /// <summary>
  /// Called when a dongle application is plugged in or removed.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  public delegate void DongleChangeDelegate();
}
