/*
 * String constants for action parameter values; each equals its own member name, so Start holds
 * "Start".
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.PredictiveAnalytics
{
    public static class PaActionParameterValue
    {
        public const string Start = "Start";
        public const string End = "End";
        public const string Complete = "Complete";
        public const string Exception = "Exception";
        public const string LicenseFound = "LicenseFound";
    }
}
