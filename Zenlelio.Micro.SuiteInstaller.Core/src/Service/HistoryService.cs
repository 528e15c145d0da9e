/*
 * Records package installs and uninstalls in two history files under the directory the persistence
 * manager supplies. Both public writers build a HistoryEntry from the package and pass it to
 * AppendEntry. AppendEntry creates the directory, rewrites the JSON history with the new entry
 * added, then appends one line to the CSV history. Any exception from those steps is reported to
 * telemetry, logged and returned as false instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using Newtonsoft.Json;
using System.IO;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class HistoryService: IHistoryService
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();
        private readonly IFileSystemEx fileSystem;
        private readonly string localStorageUri;

        public HistoryService(IFileSystemEx fileSystem, IPersistenceManager persistenceManager)
        {
            this.fileSystem = fileSystem;
            // Read once at construction, so later changes to the persistence manager's directory
            // are not seen.
            this.localStorageUri = persistenceManager.HistoryDirectory;
        }

        internal string HistoryFileNameJson => "ZenlelioMicroscopyInstaller.History.json";

        internal string HistoryFileNameCsv => "ZenlelioMicroscopyInstaller.History.csv";

        public bool WriteInstallInfo(DataModels.PackageDataModel package)
        {
            // The fourth argument is the package's InstallData as text; WriteUninstallInfo passes
            // UninstallData instead.
            var entry = new HistoryEntry(
                "Install",
                package.Id,
                package.Version.ToString(),
                package.InstallData.ToString());

            logger.Info($"Creating new entry in history file (Action: '{entry.Action}', Package: '{entry.PackageId} {entry.Version}')...");
            return AppendEntry(entry);
        }

        public bool WriteUninstallInfo(DataModels.PackageDataModel package)
        {
            var entry = new HistoryEntry(
                "Uninstall",
                package.Id,
                package.Version.ToString(),
                package.UninstallData.ToString());

            logger.Info($"Creating new entry in history file (Action: '{entry.Action}', Package: '{entry.PackageId} {entry.Version}')...");
            return AppendEntry(entry);
        }

        private bool AppendEntry(HistoryEntry entry)
        {
            try
            {
                fileSystem.Directory.CreateDirectory(localStorageUri);
                // JSON is written before CSV. If the JSON step throws, the CSV line is skipped
                // too. If the CSV step throws, the JSON file already holds the entry and the
                // method still returns false.
                WriteHistoryJsonFile(entry);
                WriteHistoryCsvFile(entry);
                return true;
            }
            catch (Exception ex)
            {
                TelemetryHelper.ReportException(ex);
                logger.Error("Exception occurred when writing to history file!", ex);
                return false;
            }
        }

        private void WriteHistoryJsonFile(HistoryEntry entry)
        {
            // The Uri constructor needs an absolute path here; LocalPath turns it back into a
            // plain file path.
            var jsonFile = new Uri(localStorageUri + @"\" + HistoryFileNameJson);
            var currentEntries = new List<HistoryEntry>();
            if (fileSystem.File.Exists(jsonFile.LocalPath))
            {
                // The whole existing list is read and rewritten on every call, so the cost grows
                // with the history's length. Unreadable JSON throws and is handled in AppendEntry.
                currentEntries = JsonConvert.DeserializeObject<List<HistoryEntry>>(fileSystem.File.ReadAllText(jsonFile.LocalPath));
            }

            currentEntries?.Add(entry);
            var json = JsonConvert.SerializeObject(currentEntries, Formatting.Indented);
            fileSystem.File.WriteAllText(jsonFile.LocalPath, json);

        }
        private void WriteHistoryCsvFile(HistoryEntry entry)
        {
            var csv = $"{entry.CreationTimeUtc}; {entry.Action}; {entry.PackageId}; {entry.Version}; {entry.Command}";
            var csvFile = new Uri(localStorageUri + @"\" + HistoryFileNameCsv);
            // The newline goes before the row, so each call adds exactly one line and a new file
            // begins with an empty line.
            fileSystem.File.AppendAllText(csvFile.LocalPath, Environment.NewLine + csv);
        }
    }
}
