/*
 * Fixed names for the EULA file, its folder and its embedded resource.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Resources.Constants
{
    public static class EulaConstants
    {
        public const string EulaFileName = "EULA.pdf";
        public const string EulaFolderName = "Microscopy License Agreement";
        /// <summary>
        /// Equals ResourceConstants.ResourcePrefix followed by EulaFileName.
        /// </summary>
        public const string EulaResourceName = "Zenlelio.Micro.SuiteInstaller.Core.Resources.EULA.pdf";
    }
}
