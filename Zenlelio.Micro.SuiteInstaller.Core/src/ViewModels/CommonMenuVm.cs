/*
 * Drives the shared main menu: navigation to the settings, license and About views, a system
 * report saved through a save-file dialog, a release-notes link, and a context-menu toggle. On
 * construction and after each DataModelChangedEvent, OnDataModelChanged rechecks whether release
 * notes exist and whether license settings apply. The release-notes check compares the suite's own
 * first package version with the running version. On a match it probes the info URL on a
 * thread-pool task and hands the result back through the synchronization context.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Service;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public sealed class CommonMenuVm : ViewModelBase
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();
        private readonly ISystemReportService systemReportService;
        private readonly IDataModelService dataModelService;
        private readonly Base.IHttpClientFactory httpClientFactory;
        private readonly IDialogService dialogService;

        public CommonMenuVm(INavigationService navigationService, ISystemReportService systemReportService, IDataModelService dataModelService, Base.IHttpClientFactory httpClientFactory, IDialogService dialogService)
        {
            this.systemReportService = systemReportService;
            this.dataModelService = dataModelService;
            this.httpClientFactory = httpClientFactory;
            this.dialogService = dialogService;

            // The event payload is discarded; every change triggers a full recheck on the
            // publishing thread.
            GetEvent<DataModelChangedEvent>().Subscribe(_ => OnDataModelChanged(), ThreadOption.PublisherThread);

            ShowSettingsCommand = new RelayCommand(_ => navigationService.NavigateTo("SettingsViewModel"));
            ShowLicenseSettingsCommand = new RelayCommand(_ => navigationService.NavigateTo("LicenseViewModel"));
            ShowAboutDialogCommand = new RelayCommand(_ => navigationService.NavigateTo(AboutWindowViewModel.Id));
            CreateSystemReportCommand = new RelayCommand(_ => CreateSystemReport());
            // Enabled only while HasReleaseNotes is true; that flag's setter prompts WPF to
            // re-query this predicate.
            ShowReleaseNotesCommand = new RelayCommand(_ => ShowReleaseNotes(), _ => HasReleaseNotes);
            ToggleContextMenuCommand = new RelayCommand(_ => ToggleContextMenu());
            ShowContextMenu = false;
            // Runs the first check immediately so the menu state is set before any data model
            // event arrives.
            OnDataModelChanged();
        }

        public ICommand ShowSettingsCommand { get; }

        public ICommand ShowLicenseSettingsCommand { get; }

        public ICommand ShowAboutDialogCommand { get; }

        public ICommand CreateSystemReportCommand { get; }

        public ICommand ShowReleaseNotesCommand { get; }

        public ICommand ToggleContextMenuCommand { get; }

        public string? ReleaseNotesUrl
        {
            get => GetProperty(() => ReleaseNotesUrl);
            private set => SetProperty(() => ReleaseNotesUrl, value);
        }

        public bool HasReleaseNotes
        {
            get => GetProperty(() => HasReleaseNotes);
            private set => SetProperty(() => HasReleaseNotes, value, CommandManager.InvalidateRequerySuggested);
        }

        public bool ShowLicenseSettings
        {
            get => GetProperty(() => ShowLicenseSettings);
            private set => SetProperty(() => ShowLicenseSettings, value);
        }

        public bool ShowContextMenu
        {
            get => GetProperty(() => ShowContextMenu);
            set => SetProperty(() => ShowContextMenu, value);
        }

        /// <summary>
        /// Runs as a fire-and-forget command handler; failures after the save dialog are logged and
        /// shown here rather than propagated.
        /// </summary>
        private async void CreateSystemReport()
        {
            var name = systemReportService.CreateSystemReportFileName();
            var title = StringResources.SelectReportFilename;
            const string defaultExt = ".zip";
            var filter = StringResources.ZipFileFilter;
            var showDlg = dialogService.ShowSaveFileDialog(out var filename, name, title, defaultExt, filter);

            // ShowSaveFileDialog returns a nullable bool; both false and null return before the
            // report is created.
            if (showDlg != true)
            {
                return;
            }

            try
            {
                // The wait cursor is restored in finally, whether the report succeeds, returns an
                // error message or throws.
                Mouse.OverrideCursor = Cursors.Wait;

                var error = await systemReportService.CreateSystemReport(filename);

                // A non-null return is shown verbatim in an error box; null produces no message.
                if (error != null)
                {
                    dialogService.ShowErrorMessageBox(error, StringResources.CreateZenlelioSystemReport);
                }
            }
            catch (Exception e)
            {
                logger.Error("CreateSystemReport failed", e);
                dialogService.ShowErrorMessageBox(StringResources.SystemReportFailed, StringResources.CreateZenlelioSystemReport);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        private void OnDataModelChanged()
        {
            ValidateReleaseNotesUrl();
            // License settings are hidden in download-only mode.
            ShowLicenseSettings = !ApplicationEnvironment.DownloadOnly;
        }
        private void ValidateReleaseNotesUrl()
        {
            if (dataModelService.OwnProduct?.AllPackages.FirstOrDefault()?.Version == ApplicationEnvironment.GetVersion())
            {
                ReleaseNotesUrl = dataModelService.OwnProduct?.InfoUrl;

                // Force the task to run on a thread pool thread to avoid deadlock with UI thread - https://stackoverflow.com/a/38881170
                Task.Run(async () =>
                {
                    var hasReleaseNotes = await WebUtils.UrlIsValid(httpClientFactory, ReleaseNotesUrl);
                    // If UrlIsValid throws, this line is skipped and HasReleaseNotes keeps its
                    // previous value.
                    SendToSynchronizationContext(() => { HasReleaseNotes = hasReleaseNotes; });
                });
            }
            else
            {
                ReleaseNotesUrl = null;
                // Both are reset so a link from an earlier matching check cannot stay active.
                HasReleaseNotes = false;
            }
        }

        private void ToggleContextMenu()
        {
            ShowContextMenu = !ShowContextMenu;
        }

        private void ShowReleaseNotes()
        {
            WebUtils.OpenUrlInBrowser(ReleaseNotesUrl);
        }
    }
}
