/*
 * Declares persistence: directories for downloads, history, install parameters, installations and
 * user settings; saving and reading the application state; user and window settings; and offline
 * folder validation. ApplicationStateDataModel is aliased to the Core data-model type, so the name
 * resolves to that type whatever the other open namespaces contain.
 */
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Base.Settings;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using ApplicationStateDataModel = Zenlelio.Micro.SuiteInstaller.Core.DataModels.ApplicationStateDataModel;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IPersistenceManager : IManager
    {
        string DownloadDirectory { get; }

        string HistoryDirectory { get; }

        string InstallParametersDirectory { get; }

        string InstallationsDirectory { get; }

        string UserSettingsDirectory { get; }

        /// <summary>
        /// Returns the last written application state or null.
        /// </summary>
        ApplicationStateDataModel LastApplicationState { get; }

        void SaveApplicationState(ApplicationStateDataModel applicationState);

        /// <summary>
        /// userSettingsFileName defaults to null, whereas ReadUserSettings takes no file name at
        /// all.
        /// </summary>
        void WriteUserSettings(UserSettings userSettings, string userSettingsFileName = null);

        string GetUserSettingsFileName(string programName);

        UserSettings ReadUserSettings();
        
        bool ValidateOfflineFolder(string path);

        void WriteWindowSettings(WindowSettings windowSettings);

        WindowSettings ReadWindowSettings();
    }
}
