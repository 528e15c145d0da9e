/*
 * Holds what a progress list shows for one package job while the suite installs or removes it. The
 * constructor sets the fixed facts once: stage, action, package, name and file details. State,
 * message, version, progress, tool tip and remaining time are properties that raise change
 * notifications as the job runs. Setting ProgressState rewrites the read-only StateText. For
 * Finished, it picks a past-tense word from Stage and Action, the same pair that chooses the
 * Operation label.
 */
using System;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public class ProgressItemVm : PropertyChangedBase
    {
        public Guid JobId { get; set; }
        public PackageDataModel Package { get; }
        public string DisplayName { get; }
        public string DownloadDirectory { get; set; }
        public string FileName { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// Recomputed from Size on every read. Size is a plain auto-property, so changing it raises
        /// no notification for Size or for this value.
        /// </summary>
        public string ReadableSize => HumanReadableFileSizeConverter.Readable(Size);

        public ProgressState ProgressState
        {
            get { return GetProperty(() => ProgressState); }
            set
            {
                // The switch runs only when SetProperty returns true, so assigning the current
                // state again leaves StateText untouched. A value not listed below also keeps the
                // previous text.
                if (SetProperty(() => ProgressState, value))
                {
                    switch (ProgressState)
                    {
                        case ProgressState.NotSetup:
                        case ProgressState.NotStarted:
                            StateText = StringResources.Queued;
                            break;
                        case ProgressState.InProgress:
                            StateText = StringResources.ProgressState_InProgress;
                            break;
                        case ProgressState.Finished:
                            // Finished is the only case whose text depends on the job. For
                            // example, a PrepareFiles job with Add shows Downloaded, and an
                            // Execute job with any other action shows Uninstalled.
                            StateText = FinalStateText;
                            break;
                        case ProgressState.Error:
                            StateText = StringResources.ProgressState_Error;
                            break;
                        case ProgressState.RebootRequired:
                            StateText = StringResources.ProgressState_RebootRequired;
                            break;
                        case ProgressState.Cancelled:
                            StateText = StringResources.ProgressState_Cancelled;
                            break;
                        case ProgressState.ContinueInstallationAfterReboot:
                            StateText = StringResources.ProgressState_Cancelled;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public string StateText
        {
            get { return GetProperty(() => StateText); }
            // The setter is private, so code outside this class changes the text only by setting
            // ProgressState.
            private set { SetProperty(() => StateText, value); }
        }

        public string ProgressMessage
        {
            get { return GetProperty(() => ProgressMessage); }
            set { SetProperty(() => ProgressMessage, value); }
        }

        public string Version
        {
            get { return GetProperty(() => Version); }
            set { SetProperty(() => Version, value); }
        }

        public double Progress
        {
            get { return GetProperty(() => Progress); }
            // ToString formats this value with P1, which treats it as a fraction: 0.425 prints as
            // 42.5 percent.
            set { SetProperty(() => Progress, value); }
        }

        public string ToolTip
        {
            get { return GetProperty(() => ToolTip); }
            set { SetProperty(() => ToolTip, value); }
        }

        public string RemainingTime
        {
            get { return GetProperty(() => RemainingTime); }
            set { SetProperty(() => RemainingTime, value); }
        }

        public Stage Stage { get; }
        public ActionType Action { get; }

        public string Operation
        {
            get
            {
                switch (Stage)
                {
                    case Stage.PrepareFiles:
                        // Any action other than Add counts as removal, so PrepareFiles shows
                        // delete and Execute shows uninstallation.
                        return Action == ActionType.Add ? StringResources.Download : StringResources.Delete;
                    case Stage.Execute:
                        return Action == ActionType.Add ? StringResources.Installation : StringResources.Uninstallation;
                    default:
                        // Only PrepareFiles and Execute have labels, so reading Operation for any
                        // other stage throws.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private string FinalStateText
        {
            get
            {
                switch (Stage)
                {
                    case Stage.PrepareFiles:
                        return Action == ActionType.Add ? StringResources.Downloaded : StringResources.Deleted;
                    case Stage.Execute:
                        return Action == ActionType.Add ? StringResources.Installed : StringResources.Uninstalled;
                    default:
                        // A job in any other stage throws here when it is set to Finished, because
                        // the setter asks for this text.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public ProgressItemVm(Stage stage, PackageDataModel package, string downloadDirectory, string fileName, long size,
            ActionType action)
        {
            // Stage and Action are assigned before ProgressState, so a state setter that needs
            // FinalStateText already sees them.
            Stage = stage;
            Action = action;
            Package = package;
            DownloadDirectory = downloadDirectory;
            FileName = fileName;
            ProgressState = ProgressState.NotStarted;
            // Package must not be null, because its Name and Version are read here.
            DisplayName = Package.Name;
            Version = Package.Version.ToString();
            Size = size;

            Progress = 0;
            // The tool tip starts as the file name, a space, and the not-started resource text.
            // Nothing in this class updates it when the state changes.
            ToolTip = fileName + " " + StringResources.NotStarted;
        }

        public override string ToString()
        {
            // Prints the package Id followed by the progress as a percentage with one decimal
            // place.
            return $"{Package.Id} {Progress:P1}";
        }
    }
}
