/*
 * Stores user settings, window settings and application state as indented JSON files. The files
 * are named after the program and kept in a UserSettings folder under the root directory. The
 * class also exposes fixed subfolder paths under that root. Initialize loads all three files and
 * must run before ActiveProvider or ConfiguredProviders are used, because both read the loaded
 * user settings. A missing, empty or unreadable file gives a new default object instead of an
 * exception. Each write first creates the folder and gives the local Users group modify rights on
 * it, then serializes. Serialization and write errors are logged and reported through
 * TelemetryHelper rather than thrown.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Managers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Abstractions;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Security.Principal;


    using Newtonsoft.Json;

    using Zenlelio.Micro.SuiteInstaller.Base;
    using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
    using Zenlelio.Micro.SuiteInstaller.Base.Settings;
    using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
    using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
    using Zenlelio.Micro.SuiteInstaller.Core.Interface;
    using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

    /// <summary>
    /// The persistence manager.
    /// </summary>
    public class PersistenceManager : IPersistenceManager
    {
        /// <summary>
        /// The user settings extension.
        /// </summary>
        private const string UserSettingsFileExtension = ".UserSettings.json";

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog logger = LoggerFactory.GetLogger();

        /// <summary>
        /// The file system.
        /// </summary>
        private readonly IFileSystemEx fileSystem;

        /// <summary>
        /// The local storage Uri.
        /// </summary>
        private readonly Uri localStorageUri;

        /// <summary>
        /// The program name.
        /// </summary>
        private readonly string programName;

        /// <summary>
        /// The root directory.
        /// </summary>
        private readonly string rootDirectory;

        /// <summary>
        /// The user settings.
        /// </summary>
        private UserSettings userSettings;

        /// <summary>
        /// The window settings.
        /// </summary>
        private WindowSettings windowSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistenceManager"/> class.
        /// </summary>
        /// <param name="rootDir">
        /// The root dir.
        /// </param>
        /// <param name="programName">
        /// The program name.
        /// </param>
        /// <param name="fileSystem">
        /// The file system.
        /// </param>
        public PersistenceManager(string rootDir, string programName, IFileSystemEx fileSystem)
        {
            this.rootDirectory = rootDir;
            this.programName = programName;
            this.fileSystem = fileSystem;
            // The folder URI is fixed at construction, and ReadSettings and WriteSettings build
            // file paths from its LocalPath. new Uri needs an absolute path, so rootDir must be
            // rooted.
            this.localStorageUri = new Uri(this.UserSettingsDirectory);
        }

        /// <inheritdoc />
        public ApplicationStateDataModel LastApplicationState { get; private set; }

        /// <inheritdoc />
        public string DownloadDirectory => PathExtension.JoinPath(this.rootDirectory, "Downloads");

        /// <inheritdoc />
        public string InstallationsDirectory => PathExtension.JoinPath(this.rootDirectory, "Installations");

        /// <inheritdoc />
        public string UserSettingsDirectory => PathExtension.JoinPath(this.rootDirectory, "UserSettings");

        /// <inheritdoc />
        public string HistoryDirectory => PathExtension.JoinPath(this.rootDirectory, "History");

        /// <inheritdoc />
        public string InstallParametersDirectory => PathExtension.JoinPath(this.rootDirectory, "InstallParameters");

        /// <inheritdoc />
        public string ActiveProvider
        {
            get
            {
                // Download-only mode keeps its own last-used provider, so changing the provider in
                // one mode does not overwrite the choice made in the other.
                return this.OfflineMode ? this.userSettings.OfflineModeLastUsedProvider : this.userSettings.LastUsedProvider;
            }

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

                // Each assignment writes the whole user settings file, even when the value is
                // unchanged.
                this.WriteSettings(this.userSettings, this.UserSettingsFileName);
            }
        }

        /// <inheritdoc />
        public IEnumerable<DataProviderMetadata> ConfiguredProviders
        {
            // Returns a copy, so callers cannot change the stored list except through the setter.
            get => this.userSettings.ConfiguredProviders.ToList();
            set
            {
                // Providers flagged IsInBuild are dropped before saving, so only the other entries
                // reach the file.
                this.userSettings.ConfiguredProviders = value.Where(p => !p.IsInBuild).ToList();
                this.WriteSettings(this.userSettings, this.UserSettingsFileName);
            }
        }

        /// <summary>
        /// Gets the user settings file name.
        /// </summary>
        private string UserSettingsFileName => this.GetUserSettingsFileName(this.programName);

        /// <summary>
        /// Gets the application state file name.
        /// </summary>
        private string ApplicationStateFileName => this.programName + ".ApplicationStateDataModel.json";

        /// <summary>
        /// Gets the window settings file name.
        /// </summary>
        private string WindowSettingsFileName => this.programName + ".WindowSettings.json";

        /// <summary>
        /// Gets a value indicating whether OfflineMode is enabled or not.
        /// </summary>
        private bool OfflineMode
        {
            get
            {
                // Read from the application environment on every access, so the provider slot
                // follows the current DownloadOnly value.
                return Base.ApplicationEnvironment.ApplicationEnvironment.DownloadOnly;
            }
        }

        /// <inheritdoc />
        public void Initialize()
        {
            logger.Info("Initializing persistance manager...");

            // Each file is read on its own. A missing or broken file falls back to defaults while
            // the other files still load.
            this.userSettings = this.ReadSettings<UserSettings>(this.UserSettingsFileName);
            this.LastApplicationState = this.ReadSettings<ApplicationStateDataModel>(this.ApplicationStateFileName);
            this.windowSettings = this.ReadSettings<WindowSettings>(this.WindowSettingsFileName);
        }

        /// <inheritdoc />
        public void SaveApplicationState(ApplicationStateDataModel applicationState)
        {
            this.LastApplicationState = applicationState;
            this.WriteSettings(applicationState, this.ApplicationStateFileName);
        }

        /// <inheritdoc />
        public string GetUserSettingsFileName(string programName)
        {
            // For example, "Setup" gives "Setup.UserSettings.json".
            return programName + UserSettingsFileExtension;
        }

        /// <inheritdoc />
        public void WriteUserSettings(UserSettings settings, string userSettingsFileName = null)
        {
            // Null selects this program's own file. Any other name writes to that file in the same
            // folder.
            var filename = userSettingsFileName != null ? userSettingsFileName : this.UserSettingsFileName;
            this.WriteSettings(settings, filename);
        }

        /// <inheritdoc />
        public UserSettings ReadUserSettings()
        {
            // Deserializes the file again on every call, returning a new object rather than the
            // instance loaded by Initialize.
            return this.ReadSettings<UserSettings>(this.UserSettingsFileName);
        }

        /// <inheritdoc />
        public void WriteWindowSettings(WindowSettings settings)
        {
            this.WriteSettings(settings, this.WindowSettingsFileName);
        }

        /// <inheritdoc />
        public WindowSettings ReadWindowSettings()
        {
            return this.ReadSettings<WindowSettings>(this.WindowSettingsFileName);
        }

        /// <inheritdoc />
        public bool ValidateOfflineFolder(string path)
        {
            // Rejects paths that PathExtension.IsValidUri does not accept, before touching the
            // file system.
            if (!PathExtension.IsValidUri(path))
            {
                return false;
            }

            // Walks from the candidate folder up to the drive root. With the root C:\Inst,
            // C:\Inst\Offline is rejected because an ancestor matches, while C:\Offline passes.
            var directory = new DirectoryInfo(path);
            var installerRootDir = new DirectoryInfo(this.rootDirectory);

            // looking for overlapping folder structure
            while (directory != null)
            {
                if (directory.FullName == installerRootDir.FullName)
                {
                    return false;
                }

                directory = directory.Parent;
            }

            // No ancestor equals the root, so the folder is neither the installer root nor inside
            // it.
            return true;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Null-safe, so this can run before Initialize has loaded the settings.
            var lastUsedProvider = this.userSettings?.LastUsedProvider ?? "?";
            var configuredProviders = this.userSettings?.ConfiguredProviders?.Count() ?? 0;

            return $"Persistence Manager (Last used provider: {lastUsedProvider}, Configured providers: {configuredProviders})";
        }

        /// <summary>
        /// The read settings.
        /// </summary>
        /// <param name="filename">
        /// The filename.
        /// </param>
        /// <typeparam name="T">
        /// T type.
        /// </typeparam>
        /// <returns>
        /// Returns the settings in <see cref="T"/>.
        /// </returns>
        private T ReadSettings<T>(string filename)
            where T : new()
        {
            // Joins the folder and file name with a backslash, and the Uri turns the result back
            // into a local path.
            var uri = new Uri(this.localStorageUri.LocalPath + "\\" + filename);
            var path = uri.LocalPath;
            try
            {
                // Uses the injected IFileSystemEx rather than System.IO directly.
                if (this.fileSystem.File.Exists(path))
                {
                    logger.Info("Reading user settings from '" + uri.LocalPath + "'.");
                    string json = this.fileSystem.File.ReadAllText(path);
                    // Newtonsoft returns null for an empty file or the JSON literal null, and both
                    // cases are handled below.
                    var settings = JsonConvert.DeserializeObject<T>(json);
                    if (settings == null)
                    {
                        logger.Warn("Deserializing file '" + filename + "' returns null. Default settings are used.");
                        return new T();
                    }

                    logger.Info("Settings read from file " + path + ".");
                    return settings;
                }

                logger.Info("No settings read! File '" + path + "' does not exist!");
                return new T();
            }
            catch (Exception exception)
            {
                // Malformed JSON, I/O errors and other failures are reported and logged here, and
                // the caller gets a default object.
                TelemetryHelper.ReportException(exception);
                logger.Error("Exception occurred when reading user settings from file '" + path + "'", exception);

                return new T();
            }
        }

        /// <summary>
        /// The write settings.
        /// </summary>
        /// <param name="settings">
        /// The settings.
        /// </param>
        /// <param name="filename">
        /// The filename.
        /// </param>
        /// <typeparam name="T">
        /// T Type.
        /// </typeparam>
        private void WriteSettings<T>(T settings, string filename)
        {
            // CreateDirectory does nothing when the folder exists. It and the access rule call run
            // outside the try block below, so an exception from CreateDirectory reaches the
            // caller.
            this.fileSystem.Directory.CreateDirectory(this.localStorageUri.LocalPath);
            this.EnsureDirectoryAccessForLocalUsersGroup(this.localStorageUri.LocalPath);
            var uri = new Uri(this.localStorageUri.LocalPath + "\\" + filename);

            try
            {
                // Indented output keeps the files readable and editable by hand.
                var json = JsonConvert.SerializeObject(settings, Formatting.Indented);
                this.fileSystem.File.WriteAllText(uri.LocalPath, json);
                logger.Info("Settings successfully written to '" + uri.LocalPath + "'.");
            }
            catch (Exception exception)
            {
                TelemetryHelper.ReportException(exception);
                var message = $"Exception occurred when writing settings to file '{uri}' (Exception: {exception})!";
                logger.Error(message);
            }
        }

        /// <summary>
        /// Gives the built-in Users group modify rights on dir, inherited by subfolders and files.
        /// It cuts off further inheritance from the parent, but keeps the rules that were already
        /// inherited by turning them into explicit rules. Failures are only logged.
        /// </summary>
        private void EnsureDirectoryAccessForLocalUsersGroup(string dir)
        {
            try
            {
                IDirectoryInfo directoryInfo = this.fileSystem.DirectoryInfo.New(dir);

                // Retrieve the existing DirectorySecurity object.
                DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();

                // Set the first parameter to true to protect the directory from inheriting AccessRule objects from the parent directory.
                // Set the second parameter to true to retain the existing inherited AccessRule objects.
                directorySecurity.SetAccessRuleProtection(true, true);

                // Define the access rights.
                FileSystemRights fileSystemRights =
                    FileSystemRights.Modify;

                // Create the access rule.
                FileSystemAccessRule accessRule =
                    new FileSystemAccessRule(
                        new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                        fileSystemRights,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow);

                // Add the rule.
                directorySecurity.AddAccessRule(accessRule);

                bool modified;
                // AddAccessRule merges the rule into the security object. ModifyAccessRule with
                // Set then replaces any other allow rules for the Users SID with exactly this
                // rule, and reports through modified whether that succeeded.
                directorySecurity.ModifyAccessRule(AccessControlModification.Set, accessRule, out modified);
                // A false result is only logged and reported, and the security object is still
                // applied below.
                if (!modified)
                {
                    var exception =
                        new InvalidOperationException(
                            "Exception occurred while attempting to give modify permission to all users for path " + dir);
                    TelemetryHelper.ReportException(exception);
                    logger.Error(exception);
                }

                // Set the new access settings.
                directoryInfo.SetAccessControl(directorySecurity);
            }
            catch (UnauthorizedAccessException)
            {
                // Lacking the rights to change the ACL is only warned about, and the caller's
                // write continues afterwards.
                logger.Warn("The current user does not have rights to change the access control for path " + dir);
            }
            catch (Exception exception)
            {
                logger.Error("Exception caught in EnsureDirectoryAccessForLocalUser for path" + dir, exception);
            }
        }
    }
}
