/*
 * Holds the namespace prefix, ending in a dot, with which EulaResourceName begins.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Resources.Constants
{
    public static class ResourceConstants
    {
        public const string ResourcePrefix = "Zenlelio.Micro.SuiteInstaller.Core.Resources.";
    }
}
