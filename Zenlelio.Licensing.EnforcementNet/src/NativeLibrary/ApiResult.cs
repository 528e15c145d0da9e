namespace Zenlelio.Licensing.EnforcementNet.NativeLibrary
{
  /// <summary>
  /// Result codes of the native licence enforcement library; a code splits at 10000 into major
  /// and minor part (see ApiResultExtensions).
  /// </summary>
  public enum ApiResult
  {
    Success = 0,
    Unknown = 1,
    BufferSize = 10003,
    ApiErrorScpConfigurationNotAvailable = 120001,
  }
}
