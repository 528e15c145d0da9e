/*
 * Prefixes an id with @Resource., so Title becomes @Resource.Title.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Json
{
    public static class StringLocalizer
    {
        public static string ConvertToLocalizableString(string locId)
        {
            return $"@Resource.{locId}";
        }
    }
}
