/*
 * Formats an error id as a "major-minor" code by splitting it at 10000, so 20013 becomes
 * "02-0013".
 */
namespace Zenlelio.Licensing.EnforcementNet.Exceptions
{
    internal static class ErrorIdExtensions
    {
        private const int _DELIMITER_POS = 10000;


        public static string ToErrorCodeString(this ErrorIds result)
        {
            var code = (int)result;
            var majorNumber = code / _DELIMITER_POS;
            var minorNumber = code % _DELIMITER_POS;

            return $"{majorNumber:D2}-{minorNumber:D4}";
        }
    }
}
