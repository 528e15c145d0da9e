/*
 * Drives the screen that offers a required self-update of the installer. When
 * SelfUpdateRequiredEvent is published, the app navigates here. Update starts the update through
 * the self-update service. Job progress and completion events, filtered by that service's current
 * update job id, then feed the progress value and text. UpdateInProgress is the shared flag: while
 * it is set, Update and Postpone are disabled. Postpone records the choice with the service and
 * leaves for the first view when the active provider is local, otherwise for Settings. Start reads
 * the release-notes URL and checks it in the background before the release-notes command is
 * enabled.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Job;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Events = Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public class SelfUpdateViewModel : ViewModelBase
    {
        #region members

        /// <summary>
        /// Navigation key for this screen; SwitchToSelfUpdateView passes it to NavigateTo.
        /// </summary>
        public const string Id = nameof(SelfUpdateViewModel);

        private readonly INavigationService navigationService;
        private readonly ISelfUpdateService selfUpdateService;
        private readonly IHttpClientFactory httpClientFactory;
        /// <summary>
        /// Read once in the constructor; Icon looks the logo up by this name on every get.
        /// </summary>
        private readonly string appLogoName;
        #endregion

        #region constructor
        public SelfUpdateViewModel(INavigationService navigationService, ISelfUpdateService selfUpdateService, IHttpClientFactory httpClientFactory)
        {
            this.navigationService = navigationService;
            this.selfUpdateService = selfUpdateService;
            this.httpClientFactory = httpClientFactory;
            // Both commands share CanUpdateOrPostpone, so UpdateInProgress enables and disables
            // them together.
            UpdateCommand = new RelayCommand(Update, CanUpdateOrPostpone);
            PostponeCommand = new RelayCommand(Postpone, CanUpdateOrPostpone);
            // Enabled only after the background check started in Start sets HasReleaseNotes.
            ShowReleaseNotesCommand = new RelayCommand(_ => ShowReleaseNotes(), _ => HasReleaseNotes);

            // All three handlers run on the publishing thread; SwitchToSelfUpdateView marshals its
            // navigation to the synchronization context itself.
            GetEvent<SelfUpdateRequiredEvent>().Subscribe(SwitchToSelfUpdateView, Events.ThreadOption.PublisherThread);
            GetEvent<JobProgressEvent>().Subscribe(OnJobProgress, Events.ThreadOption.PublisherThread);
            GetEvent<JobCompletionEvent>().Subscribe(OnJobCompletion, Events.ThreadOption.PublisherThread);

            appLogoName = ApplicationEnvironment.GetAppLogoName();
        }
        #endregion

        #region Commands

        public ICommand UpdateCommand { get; }
        public ICommand PostponeCommand { get; }
        public ICommand ShowReleaseNotesCommand { get; }
        #endregion

        #region public properties

        public string InfoText => string.Format(StringResources.UpdateRequest, ApplicationEnvironment.GetDisplayName());
        public string DescriptionText => string.Format(StringResources.UpdateDescription, ApplicationEnvironment.GetDisplayName());
        public ImageSource Icon => ExternalCommands.RetrieveZenlelioLogo(appLogoName).Source;

        public double UpdateProgress
        {
            get => GetProperty(() => UpdateProgress);
            private set => SetProperty(() => UpdateProgress, value);
        }

        public string UpdateProgressInfo
        {
            get => GetProperty(() => UpdateProgressInfo);
            private set => SetProperty(() => UpdateProgressInfo, value);
        }

        public bool UpdateInProgress
        {
            get => GetProperty(() => UpdateInProgress);
            set => SetProperty(() => UpdateInProgress, value);
        }

        public string UpdateText
        {
            get
            {
                var installedVersion = selfUpdateService.InstalledVersion;

                var requiredVersion = selfUpdateService.RequiredVersion;

                var description = $"{StringResources.YourVersionIs} {installedVersion}";

                // The server version is added when the installed version is not newer than the
                // required one. For example, installed 2.1 with required 2.3 gives two lines,
                // while installed 2.4 gives only the first.
                if (installedVersion <= requiredVersion)
                {
                    description += $@"{Environment.NewLine}{StringResources.VersionOnServer} {requiredVersion}";
                }

                return description;
            }
        }

        public string ReleaseNotesUrl { get => GetProperty(() => ReleaseNotesUrl); private set => SetProperty(() => ReleaseNotesUrl, value); }

        /// <summary>
        /// Passes InvalidateRequerySuggested to SetProperty so the release-notes command, whose
        /// CanExecute reads this flag, can be re-queried.
        /// </summary>
        public bool HasReleaseNotes { get => GetProperty(() => HasReleaseNotes); private set => SetProperty(() => HasReleaseNotes, value, CommandManager.InvalidateRequerySuggested); }

        #endregion

        #region ViewModelBase overrides
        public override void Start()
        {
            base.Start();
            ReleaseNotesUrl = selfUpdateService.ReleaseNotesUrl;
            // The URL check runs asynchronously. Its continuation acts only on a task that
            // finished without fault or cancellation; otherwise HasReleaseNotes keeps its current
            // value.
            WebUtils.UrlIsValid(this.httpClientFactory, ReleaseNotesUrl).ContinueWith(result =>
            {
                if (result != null && !result.IsCanceled && result.IsCompleted && !result.IsFaulted)
                {
                    // The continuation is not on the UI thread, so the flag is set through the
                    // synchronization context.
                    SendToSynchronizationContext(() => { HasReleaseNotes = result.Result; });
                }
            });
        }
        #endregion

        #region private methods

        private void OnJobCompletion(JobResult jobResult)
        {
            // Progress and completion of any other job are ignored.
            if (jobResult.Job.Id == selfUpdateService.CurrentUpdateJobId)
            {
                if (jobResult.Success)
                {
                    // Clearing the flag re-enables Update and Postpone through
                    // CanUpdateOrPostpone.
                    UpdateInProgress = false;
                }
                else
                {
                    // On failure only the message changes; UpdateInProgress keeps its value, so
                    // both buttons stay disabled.
                    UpdateProgressInfo = string.Format(StringResources.FailedWithError, jobResult.ErrorInfo);
                }
            }
        }

        private void OnJobProgress(JobProgressInfo progress)
        {
            if (progress.Job.Id == selfUpdateService.CurrentUpdateJobId)
            {
                // Scales the job's progress by 100 for display; for example, 0.4 becomes 40.0.
                UpdateProgress = progress.Progress * 100.0;
                UpdateProgressInfo = progress.ProgressInfo.Description;
                // Also set here, so any progress report for the current job marks the screen busy
                // even if Update did not set the flag.
                UpdateInProgress = true;
            }
        }

        private void Update()
        {
            // Telemetry records both versions before the update is started.
            TelemetryHelper.ReportSelfUpdate(this.selfUpdateService.InstalledVersion, this.selfUpdateService.RequiredVersion);

            this.selfUpdateService.StartSelfUpdate();
            UpdateInProgress = true;
            // Makes WPF re-run CanExecute now, so Update and Postpone grey out at once.
            CommandManager.InvalidateRequerySuggested();
        }

        private bool CanUpdateOrPostpone()
        {
            return !UpdateInProgress;
        }

        private void Postpone()
        {
            TelemetryHelper.ReportSelfUpdatePostponed(this.selfUpdateService.InstalledVersion, this.selfUpdateService.RequiredVersion);

            selfUpdateService.PostponeSelfUpdate();

            // With a local active provider the user continues to the usual first screen. With a
            // remote or missing active provider, Settings opens instead. There, remote sources are
            // filtered out once the update is postponed, unless the installation is locked and the
            // source is locked.
            if (ServiceLocator.GetInstance<IDataProviderManager>().ActiveProvider?.IsLocal == true)
            {
                NavigationHelper.DetermineFirstView(out string startupViewModelId, out string previousViewModelId);

                navigationService.NavigateTo(startupViewModelId);
                // The back target comes from the same DetermineFirstView call and is set after
                // navigating.
                navigationService.SetPreviousViewModel(previousViewModelId);
            }
            else
            {
                navigationService.NavigateTo(SettingsViewModel.Id);
            }
        }

        private void SwitchToSelfUpdateView()
        {
            // The event is handled on the publisher thread, so navigation is marshalled to the
            // synchronization context.
            SendToSynchronizationContext(() =>
            {
                navigationService.NavigateTo(Id);
            });
        }
        private void ShowReleaseNotes()
        {
            // Opens the URL read in Start.
            WebUtils.OpenUrlInBrowser(ReleaseNotesUrl);
        }

        #endregion
    }
}
