/*
 * Serves the IUserSettings values from in-memory UserSettings and WindowSettings objects loaded
 * through IPersistenceManager, and writes both back when they change. Initialize must run before
 * any property is used, because the getters read the loaded objects. Most setters compare with the
 * stored value and write only on a change. SetCommandLineOptions swaps in a provider and download
 * folder given on the command line, after keeping a deep copy of the settings and the offline
 * flag. ClearCommandLineOptions restores that copy. Proxy credentials are held only in memory,
 * with the password kept in encrypted form.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;

    using Autofac;
    using Autofac.Features.Metadata;


    using Zenlelio.Micro.SuiteInstaller.Base;
    using Zenlelio.Micro.SuiteInstaller.Base.Enums;
    using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
    using Zenlelio.Micro.SuiteInstaller.Base.Settings;
    using Zenlelio.Micro.SuiteInstaller.Core.Interface;
    using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
    using Zenlelio.Micro.SuiteInstaller.Base.Utilities;

    /// <summary>
    /// The settings manager.
    /// </summary>
    public class SettingsManager : IUserSettings
    {
        /// <summary>
        /// Name of the single provider entry created from the command line. Both last-used slots
        /// point to it, so it is active in either mode.
        /// </summary>
        public const string CommandLineProvider = "CommandLineProvider";

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog logger = LoggerFactory.GetLogger();

        /// <summary>
        /// Loads the user and window settings, receives every write, and supplies the directory
        /// paths.
        /// </summary>
        private readonly IPersistenceManager persistenceManager;

        /// <summary>
        /// The user settings.
        /// </summary>
        private UserSettings userSettings;

        /// <summary>
        /// Deep copy taken by SetCommandLineOptions. It is null whenever no command-line options
        /// are in effect, and ClearCommandLineOptions uses that as its guard.
        /// </summary>
        private UserSettings savedUserSettings;
        private bool savedOfflineMode;

        /// <summary>
        /// The window settings.
        /// </summary>
        private WindowSettings windowSettings;

        /// <summary>
        /// Proxy data is kept only in these fields, never in the settings files. The password is
        /// held as returned by Encryption.Encrypt.
        /// </summary>
        private string proxyUsername;
        private string proxyPassword;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsManager"/> class.
        /// </summary>
        /// <param name="persistenceManager">
        /// The persistence Manager.
        /// </param>
        /// <param name="downloadOnly">
        /// Start this application in download only mode.
        /// </param>
        public SettingsManager(IPersistenceManager persistenceManager, bool downloadOnly)
        {
            this.persistenceManager = persistenceManager;
            // Set here at start, but SetCommandLineOptions and ClearCommandLineOptions can change
            // it later.
            this.OfflineMode = downloadOnly;
        }

        /// <inheritdoc />
        public string AuthenticationToken
        {
            get
            {
                return this.userSettings.AuthenticationToken;
            }

            set
            {
                // Writes only on a real change, so assigning the same token again leaves the files
                // untouched. The other setters that compare values work the same way.
                if (value != this.userSettings.AuthenticationToken)
                {
                    this.userSettings.AuthenticationToken = value;
                    this.WriteSettings();
                }
            }
        }

        /// <inheritdoc />
        public string LastLoginDate
        {
            get
            {
                return this.userSettings.LastLoginDate;
            }
            set
            {
                if (value != this.userSettings.LastLoginDate)
                {
                    this.userSettings.LastLoginDate = value;
                    this.WriteSettings();
                }
            }
        }

        /// <inheritdoc />
        public long? LastBootUpTickCount
        {
            get
            {
                return this.userSettings.LastBootUpTickCount;
            }
            set
            {
                // The comparison is lifted over nullable values: null differs from any number and
                // two nulls are equal, so clearing a value that is already unset does not write.
                if (value != this.userSettings.LastBootUpTickCount)
                {
                    this.userSettings.LastBootUpTickCount = value;
                    this.WriteSettings();
                }
            }
        }

        /// <inheritdoc />
        public string AcceptedEulaFileHash
        {
            get
            {
                return this.userSettings.AcceptedEulaFileHash;
            }
            set
            {
                if (value != this.userSettings.AcceptedEulaFileHash)
                {
                    this.userSettings.AcceptedEulaFileHash = value;
                    this.WriteSettings();
                }
            }
        }

        /// <inheritdoc />
        public NetworkCredential ProxyCredentials
        {
            get
            {
                // If either part is missing the result is null, rather than a credential with an
                // empty field.
                if (proxyUsername == null || proxyPassword == null)
                {
                    return null;
                }
                // Decrypted with the current-user scope on every read, so the plain password is
                // never stored in a field.
                string pw = Encryption.Decrypt(proxyPassword, DataProtectionScope.CurrentUser);
                return new NetworkCredential(proxyUsername, pw);
            }
            set
            {
                // A null assignment is ignored, so the earlier credentials stay in place.
                if (value != null)
                {
                    proxyUsername = value.UserName;
                    proxyPassword = Encryption.Encrypt(value.Password, DataProtectionScope.CurrentUser);
                }
            }
        }

        /// <inheritdoc />
        public CultureInfo ActiveCulture
        {
            get
            {
                // An empty or missing name means automatic culture and gives null. new CultureInfo
                // throws for a name the system does not recognize.
                if (string.IsNullOrEmpty(this.userSettings.LastUsedCulture))
                {
                    return null;
                }
                else
                {
                    return new CultureInfo(this.userSettings.LastUsedCulture);
                }
            }

            set
            {
                // Stores only the culture name, for example "de". Assigning null after a culture
                // stores null, which counts as a change and is written.
                string newName = value?.Name;
                if (newName != this.userSettings.LastUsedCulture)
                {
                    this.userSettings.LastUsedCulture = value?.Name;
                    this.WriteSettings();
                }
            }
        }

        /// <inheritdoc />
        public string ActiveProvider
        {
            // Uses this class's own OfflineMode, which command-line options can switch, to pick
            // which of the two provider slots is read and written.
            get => this.OfflineMode ? this.userSettings.OfflineModeLastUsedProvider : this.userSettings.LastUsedProvider;
            set
            {
                if (this.OfflineMode)
                {
                    this.userSettings.OfflineModeLastUsedProvider = value;
                }
                else
                {
                    this.userSettings.LastUsedProvider = value;
                }

                // Always writes, even when the value is unchanged.
                this.WriteSettings();
            }
        }

        /// <inheritdoc />
        public IEnumerable<DataProviderMetadata> ConfiguredProviders
        {
            // Returns a copy, so callers cannot change the stored list in place.
            get => this.userSettings.ConfiguredProviders.ToList();
            set
            {
                // Providers flagged IsInBuild are removed before storing.
                this.userSettings.ConfiguredProviders = value.Where(p => !p.IsInBuild).ToList();
                this.WriteSettings();
            }
        }

        /// <inheritdoc />
        public string InstallationsDirectory => this.persistenceManager.InstallationsDirectory;

        /// <inheritdoc />
        public string DownloadDirectory => this.persistenceManager.DownloadDirectory;

        /// <inheritdoc />
        public bool ApplyProductFilter
        {
            get
            {
                return this.userSettings.ApplyProductFilter;
            }

            set
            {
                if (this.userSettings.ApplyProductFilter != value)
                {
                    this.userSettings.ApplyProductFilter = value;
                    this.WriteSettings();
                }
            }
        }

        /// <inheritdoc />
        public bool ShowOutOfSupportProducts
        {
            get
            {
                return this.userSettings.ShowOutOfSupportProducts;
            }

            set
            {
                if (this.userSettings.ShowOutOfSupportProducts != value)
                {
                    this.userSettings.ShowOutOfSupportProducts = value;
                    this.WriteSettings();
                }
            }
        }

        /// <inheritdoc />
        public bool ShowPrerequisitePackages
        {
            get
            {
                return this.userSettings.ShowPrerequisitePackages;
            }

            set
            {
                if (this.userSettings.ShowPrerequisitePackages != value)
                {
                    this.userSettings.ShowPrerequisitePackages = value;
                    this.WriteSettings();
                }
            }
        }

        /// <inheritdoc />
        public bool ExpertMode
        {
            get
            {
                // ExpertMode is stored in the ShowDeprecatedPackages field of the settings file.
                return this.userSettings.ShowDeprecatedPackages;
            }

            set
            {
                if (this.userSettings.ShowDeprecatedPackages != value)
                {
                    this.userSettings.ShowDeprecatedPackages = value;
                    this.WriteSettings();
                }
            }
        }

        /// <inheritdoc />
        public bool OfflineMode { get; private set; }

        /// <inheritdoc />
        public string OfflineRootFolder
        {
            get
            {
                return this.userSettings.OfflineModeFolder;
            }

            set
            {
                if (this.userSettings.OfflineModeFolder != value)
                {
                    this.userSettings.OfflineModeFolder = value;
                    this.WriteSettings();
                }
            }
        }

        /// <inheritdoc />
        public WindowSettings WindowSettings
        {
            get
            {
                return this.windowSettings;
            }

            set
            {
                if (this.windowSettings != value)
                {
                    this.windowSettings = value;
                    // Writes both the window file and the user file, not only the window settings.
                    this.WriteSettings();
                }
            }
        }

        /// <inheritdoc />
        public string CurrentDownloadDirectory
        {
            get
            {
                // Outside offline mode this is the standard download folder under the persistence
                // root.
                if (!this.OfflineMode)
                {
                    return this.DownloadDirectory;
                }
                else
                {
                    var folder = this.OfflineRootFolder;
                    // With no offline folder set the result is null. Otherwise the offline root is
                    // joined with "Downloads\".
                    return folder == null ? null : PathExtension.JoinPath(folder, "Downloads\\");
                }
            }
        }

        /// <inheritdoc />
        public void Initialize()
        {
            // Both objects must be loaded before any property is used, because the getters
            // dereference them without checking.
            this.userSettings = this.persistenceManager.ReadUserSettings();
            this.windowSettings = this.persistenceManager.ReadWindowSettings();

            // Logs the loaded values once at startup.
            this.LogSettings("Initiating");
        }

        /// <summary>
        /// Applies a provider, a download folder, or both, and either argument may be null. Nothing
        /// is written here; the changes reach the files only with the next WriteSettings.
        /// </summary>
        public void SetCommandLineOptions(string provider, string downloadFolder = null)
        {
            // A copy is saved with the offline mode, so the changes below do not reach it and
            // ClearCommandLineOptions brings both back.
            this.savedUserSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<UserSettings>(Newtonsoft.Json.JsonConvert.SerializeObject(this.userSettings));
            this.savedOfflineMode = this.OfflineMode;

            // Offline mode is cleared first and set again only when a download folder is given, so
            // passing only a provider runs online.
            this.OfflineMode = false;
            if (provider != null)
            {
                var uri = new Uri(provider);
                var type = uri.IsFile ? DataProviderType.LocalFile : DataProviderType.RemoteFile;

                // Replaces every configured provider with the single command-line entry.
                this.userSettings.ConfiguredProviders = new[] { new DataProviderMetadata(CommandLineProvider, type, provider, false) };
                this.userSettings.LastUsedProvider = CommandLineProvider;
                // Both slots are set, so the provider is active in whichever mode applies.
                this.userSettings.OfflineModeLastUsedProvider = CommandLineProvider;
            }

            if (downloadFolder != null)
            {
                this.userSettings.OfflineModeFolder = downloadFolder;
                this.OfflineMode = true;
            }
        }

        public void ClearCommandLineOptions()
        {
            // Does nothing without a prior SetCommandLineOptions. A second call also does nothing,
            // because the copy is cleared after it is restored.
            if (this.savedUserSettings != null)
            {
                this.userSettings = this.savedUserSettings;
                this.OfflineMode = this.savedOfflineMode;
                this.savedUserSettings = null;
            }
        }

        /// <inheritdoc />
        public void ResetToFactoryDefault()
        {
            // Replaces both objects with defaults and writes them. Proxy credentials held in
            // memory are kept.
            this.userSettings = new UserSettings();
            this.windowSettings = new WindowSettings();

            this.LogSettings("Reset to factory defaults");
            this.WriteSettings();
        }

        /// <inheritdoc />
        public void ResetUserSettingsToFactoryDefault(string userSettingsFileName)
        {
            // Writes defaults to the named file only, and the settings held by this instance do
            // not change.
            this.persistenceManager.WriteUserSettings(new UserSettings(), userSettingsFileName);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Null-safe, so this can run before Initialize.
            var lastUsedProvider = this.userSettings?.LastUsedProvider ?? "?";
            var configuredProviders = this.userSettings?.ConfiguredProviders?.Count() ?? 0;

            return $"SettingsManager (Last used provider: {lastUsedProvider}, Configured providers: {configuredProviders})";
        }

        /// <summary>
        /// The write settings.
        /// </summary>
        private void WriteSettings()
        {
            // Logs first, then writes the user settings and the window settings together, so any
            // change rewrites both files.
            this.LogSettings("Writing");
            this.persistenceManager.WriteUserSettings(this.userSettings);
            this.persistenceManager.WriteWindowSettings(this.windowSettings);
        }

        /// <summary>
        /// Logs the settings.
        /// </summary>
        /// <param name="action">
        /// The action.
        /// </param>
        private void LogSettings(string action)
        {
            logger.Info(action + " user settings: =========================================================");
            // Read through the ActiveProvider property, so the value logged depends on
            // OfflineMode.
            logger.Info("==== Active data provider:     " + this.ActiveProvider);

            if (this.userSettings != null)
            {
                logger.Info("==== Configured providers:");
                foreach (var p in this.userSettings.ConfiguredProviders)
                {
                    logger.Info($"                               {p.Name} - {p.Type} - {p.Url}");
                }
            }
            else
            {
                logger.Warn("==== user settings is NULL");
            }

            var lastCulture = this.userSettings?.LastUsedCulture ?? "null";
            // Only whether a token exists is logged, never the token itself.
            var authenticated = this.AuthenticationToken == null ? "No" : "Yes";
            // The null-safe chain logs "null" when there is no application state or no progress
            // items.
            var pendingItems = this.persistenceManager?.LastApplicationState?.ProgressItems?.Count.ToString() ?? "null";

            logger.Info($"==== Offline mode:             {this.OfflineMode}");
            logger.Info("==== Offline root folder:      " + this.OfflineRootFolder);
            logger.Info("==== Active culture:           " + lastCulture);
            logger.Info($"==== Expert mode:              {this.ExpertMode}");
            logger.Info($"==== Last reboot time:         {this.LastBootUpTickCount}");
            logger.Info($"==== Show prerequisites:       {this.ShowPrerequisitePackages}");
            logger.Info($"==== Std. download folder:     " + this.DownloadDirectory);
            logger.Info($"==== Current download folder:  " + this.CurrentDownloadDirectory);
            logger.Info("==== Authenticated:            " + authenticated);
            logger.Info("==== Pending items:            " + pendingItems);
            logger.Info("================================================================================");
        }
    }
}
