/*
 * Consolidates, removes and looks up licenses across the .lic files found by LicenseFilePath,
 * working on the license strings that FeatureParser extracts from each file's text. The file list
 * is read once at construction and shared by all three public methods. Consolidate strips from
 * each file the licenses already seen in earlier files. RemoveLicenseFiles marks removals on
 * in-memory snapshots and touches disk only afterwards. GetFulfillmentsWithLicenseFile parses only
 * the files that hold every given license.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenlelio.Licensing.ActivationLibrary.Types;

namespace Zenlelio.Licensing.ActivationLibrary
{
    internal partial class LicenseFileManager
    {
        private readonly ILog _Logger;
        /// <summary>
        /// Filled once in the constructor and never refreshed, so paths of files that Consolidate
        /// or RemoveLicenseFiles deleted or rewrote stay in the list for later calls on this
        /// instance.
        /// </summary>
        private readonly List<string> _LicenseFiles;

        public LicenseFileManager(ILog logger)
        {
            _Logger = logger;
            _LicenseFiles = LicenseFilePath.GetLicenseFiles();
        }

        public void Consolidate()
        {
            try
            {
                CreateLogMessage("ConsolidateLicenseFiles Start", LogType.Debug);
                // With fewer than two files there is nothing to compare against, so only the start
                // and end are logged.
                if (_LicenseFiles.Count >= 2)
                {
                    // first license file is considered to be the actual one
                    var licenses = FeatureParser.GetLicenses(File.ReadAllText(_LicenseFiles[0]));
                    for (var i = 1; i < _LicenseFiles.Count; i++)
                    {
                        var isDirty = false;
                        var fileContent = File.ReadAllText(_LicenseFiles[i]);
                        foreach (var license in licenses)
                        {
                            // Matching is a plain substring search, and Replace blanks every
                            // occurrence of the license text. Example: A holds L1 and L2, and B
                            // holds L1 and L3, so B loses L1 and is rewritten. A later file C
                            // holding only L3 is then left blank and is deleted.
                            if (fileContent.Contains(license))
                            {
                                fileContent = fileContent.Replace(license, string.Empty);
                                isDirty = true;
                            }
                        }

                        if (isDirty)
                        {
                            // Text that is only whitespace after the removals counts as empty, so
                            // the file is deleted rather than written.
                            if (string.IsNullOrWhiteSpace(fileContent))
                            {
                                CreateLogMessage($"License consolidation. Delete license file {_LicenseFiles[i]}.", LogType.Info);
                                CreateLogMessage($"License file {_LicenseFiles[i]} with content: {File.ReadAllText(_LicenseFiles[i])}", LogType.Debug);
                                File.Delete(_LicenseFiles[i]);
                            }
                            else
                            {
                                CreateLogMessage($"License consolidation. Change license file {_LicenseFiles[i]}", LogType.Info);
                                // The file is read again for the log because fileContent already
                                // has the licenses stripped.
                                CreateLogMessage($"License file {_LicenseFiles[i]} old content: {File.ReadAllText(_LicenseFiles[i])}", LogType.Debug);
                                File.WriteAllText(_LicenseFiles[i], fileContent);
                            }
                        }

                        // The licenses left in this file, changed or not, are added to the list, so
                        // files after it are compared against them too.
                        licenses.AddRange(FeatureParser.GetLicenses(fileContent));
                    }
                }
            }
            catch (Exception ex)
            {
                CreateLogMessage(ex.Message, LogType.Error);
                // The bare throw keeps the original stack trace, and the finally block still logs
                // the end.
                throw;
            }
            finally
            {
                CreateLogMessage("ConsolidateLicenseFiles end", LogType.Debug);
            }
        }

        public void RemoveLicenseFiles(IEnumerable<string> licenseFilesToRemove)
        {
            try
            {
                CreateLogMessage("RemoveLicenseFiles Start", LogType.Debug);
                // Each file is read and parsed once up front, and every removal below changes only
                // these snapshots.
                var allLicenseInfos = _LicenseFiles.Select(file => new LicenseFileInfo(file)).ToList();
                foreach (var fileContent in licenseFilesToRemove)
                {
                    var featuresToRemove = FeatureParser.GetLicenses(fileContent);
                    // A file matches only if it holds every license of this input, so a file
                    // holding just some of them is left alone. An input that parses to no licenses
                    // matches every file but removes nothing.
                    var containsLicense = allLicenseInfos.Where(info => info.ContainsLicenses(featuresToRemove)).ToList();

                    if (containsLicense.Any())
                    {
                        var fileNames = containsLicense.Select(info => info.FileName);
                        CreateLogMessage("License file " + string.Join(", ", fileNames) + " with content: " + fileContent, LogType.Debug);
                        containsLicense.ForEach(file => { file.RemoveLicenses(featuresToRemove); });
                    }
                    else
                    {
                        CreateLogMessage("No license file contains the licenses: " + fileContent + ".", LogType.Debug);
                    }
                }

                // Disk changes start only after all inputs are matched; files whose status is
                // Unchanged fall through the switch.
                foreach (var fileInfo in allLicenseInfos)
                {
                    switch (fileInfo.Status)
                    {
                        case LicenseFileInfo.FileStatus.Update:
                            CreateLogMessage("Update license file " + fileInfo.FileName + ".", LogType.Info);
                            // The new text starts from the content read at construction and blanks
                            // each deleted license string, so any non-license text in the file is
                            // kept.
                            var newFileContent = fileInfo.DeletedLicenses.Aggregate(fileInfo.FileContent, (current, license) => current.Replace(license, string.Empty));
                            File.WriteAllText(fileInfo.FileName, newFileContent);
                            break;
                        case LicenseFileInfo.FileStatus.Delete:
                            CreateLogMessage("Delete license file " + fileInfo.FileName + ".", LogType.Info);
                            // Delete is chosen when no licenses remain, even if other text is
                            // still in the file.
                            File.Delete(fileInfo.FileName);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                CreateLogMessage(ex.Message, LogType.Error);
                throw;
            }
            finally
            {
                CreateLogMessage("RemoveLicenseFiles end", LogType.Debug);
            }
        }

        public List<Fulfillment> GetFulfillmentsWithLicenseFile(string licenseFile)
        {
            try
            {
                CreateLogMessage("GetFulfillmentWithLicenseFile Start", LogType.Debug);

                var allLicenseInfos = _LicenseFiles.Select(file => new LicenseFileInfo(file)).ToList();
                var searchedLicenses = FeatureParser.GetLicenses(licenseFile);
                var fulfillments = new Dictionary<string, Fulfillment>();
                // One dictionary is shared by every matching file, so the results from all of them
                // end up in the single returned list.
                foreach (var fileInfo in allLicenseInfos.Where(existingLicense => existingLicense.ContainsLicenses(searchedLicenses)))
                {
                    FeatureParser.ParseFulfillmentData(fileInfo.FileContent, fulfillments, string.Empty, fileInfo.FileName);
                }

                return fulfillments.Values.ToList();
            }
            catch (Exception ex)
            {
                CreateLogMessage(ex.Message, LogType.Error);
                throw;
            }
            finally
            {
                CreateLogMessage("GetFulfillmentWithLicenseFile end", LogType.Debug);
            }
        }

        private void CreateLogMessage(string message, LogType logType)
        {
            // A null logger is allowed; messages are then dropped.
            _Logger?.LogMessage(message, logType);
        }

        private sealed partial class LicenseFileInfo
        {
            private readonly List<string> _Licenses;
            private readonly IReadOnlyList<string> _OriginalLicenses;

            public LicenseFileInfo(string filename)
            {
                FileName = filename;
                FileContent = File.ReadAllText(FileName);
                _Licenses = FeatureParser.GetLicenses(FileContent);
                // This copy keeps the licenses as first parsed, so Status and DeletedLicenses can
                // compare it with _Licenses after removals.
                _OriginalLicenses = new List<string>(_Licenses);
            }

            public string FileName { get; }
            public string FileContent { get; }

            public FileStatus Status
            {
                get
                {
                    // RemoveAll only removes, so equal sequences mean nothing was removed. A file
                    // that had no licenses at all is always Unchanged.
                    if (_OriginalLicenses.SequenceEqual(_Licenses))
                    {
                        return FileStatus.Unchanged;
                    }

                    return !_Licenses.Any() ? FileStatus.Delete : FileStatus.Update;
                }
            }

            /// <summary>
            /// Except yields distinct strings, so a license that appears twice is listed once;
            /// Replace later still blanks every occurrence.
            /// </summary>
            public IEnumerable<string> DeletedLicenses => _OriginalLicenses.Except(_Licenses);

            /// <summary>
            /// Compares whole license strings exactly; an empty argument returns true.
            /// </summary>
            public bool ContainsLicenses(IEnumerable<string> licenses) => licenses.All(_Licenses.Contains);

            /// <summary>
            /// Drops every entry, duplicates included, that equals one of the given licenses.
            /// </summary>
            public void RemoveLicenses(IEnumerable<string> licenses) => _Licenses.RemoveAll(licenses.Contains);

            public enum FileStatus
            {
                Unchanged,
                Update,
                Delete
            }
        }
    }
}
