/*
 * Holds process-wide installer settings: fixed names, a root path, a product GUID and a
 * DownloadOnly switch. GetDisplayName and GetAppLogoName read that switch on every call, so it
 * must be set before either is used, or the name and logo will not match the mode.
 */
using System.Reflection;

namespace Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment
{
    public static class ApplicationEnvironment
    {
        public const string ProgramName = "ZenlelioMicroscopyInstaller";
        public const string CompanyName = "Carl Zenlelio";
        public const string CliProgramName = "MISADEX";
        public const string InstallerDisplayName = "ZENLELIO Microscopy Installer";
        public const string DownloaderDisplayName = "ZENLELIO Microscopy Downloader";
        public const string InstallerRootDirectory = CompanyName + "\\MicroscopyInstaller";

        /// <summary>
        /// Shared static flag with no synchronization; false selects the installer text and logo,
        /// true the downloader ones.
        /// </summary>
        public static bool DownloadOnly { get; set; } = false;

        /// <summary>
        /// Contains the product ID, identifying this as a to be deployed release.
        /// </summary>
        public static Guid ProductId { get; } = new Guid("7DED3084-6436-4DE7-B42F-8578681ECF3A");

        public static Version GetVersion()
        {
            // Returns null when the process has no managed entry assembly.
            return Assembly.GetEntryAssembly()?.GetName().Version;
        }

        public static string GetDisplayName()
        {
            return DownloadOnly ? DownloaderDisplayName : InstallerDisplayName;
        }

        public static string GetAppLogoName()
        {
            return DownloadOnly ? "Downloader_64x64.bmp" : "Applogo64px.bmp";
        }

        public const string OwnPackageId = "Microscopy.Installer";
    }
}
