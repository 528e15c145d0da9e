/*
 * Converts an ApiResult into a "major-minor" error code by splitting its integer value at 10000,
 * so 20005 becomes "02-0005".
 */
namespace Zenlelio.Licensing.EnforcementNet.NativeLibrary
{
  internal static class ApiResultExtensions
  {
    private const int _DELIMITER_POS = 10000;

    public static string ToErrorCode(this ApiResult result)
    {
      var value = (int)result;
      var majorCode = value / _DELIMITER_POS;
      var minorCode = value % _DELIMITER_POS;
      return $"{majorCode:D2}-{minorCode:D4}";      
    }
  }
}
