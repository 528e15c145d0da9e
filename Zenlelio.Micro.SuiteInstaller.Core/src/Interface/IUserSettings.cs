/*
 * Declares the user's settings: culture, active provider name and configured providers, offline
 * mode and root folder, directories, display and expert flags, authentication token and last
 * login, boot tick count, accepted EULA hash, window settings and proxy credentials.
 * SetCommandLineOptions takes a provider and an optional download folder, ClearCommandLineOptions
 * takes nothing, and two calls reset to factory defaults.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Net;

using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Settings;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IUserSettings
    {
        CultureInfo ActiveCulture { get; set; }

        string ActiveProvider { get; set; }

        IEnumerable<DataProviderMetadata> ConfiguredProviders { get; set; }

        /// <summary>
        /// Read-only here, like the three directory properties, unlike the settable
        /// OfflineRootFolder.
        /// </summary>
        bool OfflineMode { get; }

        string OfflineRootFolder { get; set; }

        string CurrentDownloadDirectory { get; }

        string InstallationsDirectory { get; }

        string DownloadDirectory { get; }

        bool ApplyProductFilter { get; set; }

        bool ShowPrerequisitePackages { get; set; }
        
        bool ShowOutOfSupportProducts { get; set; }

        bool ExpertMode { get; set; }

        string AuthenticationToken { get; set; }

        string LastLoginDate { get; set; }

        /// <summary>
        /// Nullable, so the setting can hold no value.
        /// </summary>
        long? LastBootUpTickCount { get; set; }

        string AcceptedEulaFileHash { get; set; }

        WindowSettings WindowSettings { get; set; }

        /// <summary>
        /// A System.Net.NetworkCredential, which carries a user name and password.
        /// </summary>
        NetworkCredential ProxyCredentials { get; set; }

        void ResetToFactoryDefault();

        void ResetUserSettingsToFactoryDefault(string userSettingsFileName);

        void SetCommandLineOptions(string provider, string downloadFolder = null);

        void ClearCommandLineOptions();
    }
}
