using System;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System.Linq.Expressions;

using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Service;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public sealed class AboutWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Navigation key for this view; CommonMenuVm passes it to NavigateTo to open the About
        /// view.
        /// </summary>
        public const string Id = nameof(AboutWindowViewModel);
        private readonly INavigationService navigationService;
        private readonly IDataModelService dataModelService;
        private readonly Base.IHttpClientFactory httpClientFactory;
        private readonly Version applicationVersion;
        private readonly string appLogoName;

        public AboutWindowViewModel(INavigationService navigationService, IDataModelService dataModelService, Base.IHttpClientFactory httpClientFactory)
        {
            this.navigationService = navigationService;
            this.dataModelService = dataModelService;
            this.httpClientFactory = httpClientFactory;

            // PublisherThread runs OnDataModelChanged on whichever thread publishes the event, so
            // the provider properties are written from that thread.
            GetEvent<DataModelChangedEvent>().Subscribe(OnDataModelChanged, ThreadOption.PublisherThread);

            Header = ApplicationEnvironment.GetDisplayName();
            applicationVersion = ApplicationEnvironment.GetVersion();
            appLogoName = ApplicationEnvironment.GetAppLogoName();

            ApplicationVersion = $"Version: {applicationVersion}";
            ApplicationCopyRight = "© Example Optics Ltd., 2026. All rights reserved.";

            // Initial provider text; if no provider is active the description is null and only the
            // label, tab and colon remain.
            SetProviderInfo(this.dataModelService.ActiveProvider?.Description, DataProvider.DataProviderStatusConverter.ToShortString(this.dataModelService.ProviderStatus));
        }

        /// <summary>
        /// Each read of these command properties builds a new RelayCommand instance.
        /// </summary>
        public ICommand ReturnToPreviousState => new RelayCommand(_ => navigationService.NavigateBack());

        public ICommand OpenFossDisclosure => new RelayCommand(_ => ExternalCommands.ShowFossDisclosure());

        public ICommand ShowReleaseNotesCommand => new RelayCommand(_ => ShowReleaseNotes(), _ => HasReleaseNotes);

        public System.Windows.Media.ImageSource ZenlelioLogo => ExternalCommands.RetrieveZenlelioLogo(appLogoName).Source;

        public string Header
        {
            get => GetProperty(() => Header);
            private init => SetProperty(() => Header, value);
        }

        public string ApplicationVersion
        {
            get => GetProperty(() => ApplicationVersion);
            private init => SetProperty(() => ApplicationVersion, value);
        }

        public string ReleaseNotesUrl
        {
            get => GetProperty(() => ReleaseNotesUrl);
            private set => SetProperty(() => ReleaseNotesUrl, value);
        }

        public bool HasReleaseNotes
        {
            get => GetProperty(() => HasReleaseNotes);
            // Passing CommandManager.InvalidateRequerySuggested with the setter lets WPF re-ask
            // ShowReleaseNotesCommand whether it can run once availability changes.
            private set => SetProperty(() => HasReleaseNotes, value, CommandManager.InvalidateRequerySuggested);
        }

        public string ApplicationCopyRight
        {
            get => GetProperty(() => ApplicationCopyRight);
            set => SetProperty(() => ApplicationCopyRight, value);
        }

        public string ProviderDescription
        {
            get => GetProperty(() => ProviderDescription);
            set => SetProperty(() => ProviderDescription, value);
        }

        public string ProviderStatus
        {
            get => GetProperty(() => ProviderStatus);
            set => SetProperty(() => ProviderStatus, value);
        }

        public override void Start()
        {
            base.Start();

            if (dataModelService.OwnProduct?.AllPackages.FirstOrDefault()?.Version == applicationVersion)
            {
                ReleaseNotesUrl = dataModelService.OwnProduct?.InfoUrl;

                // The probe is not awaited; the discard lets Start return at once while the
                // continuation finishes later.
                _ = WebUtils.UrlIsValid(httpClientFactory, ReleaseNotesUrl).ContinueWith(result =>
                {
                    // A cancelled or faulted probe leaves HasReleaseNotes at its previous value,
                    // so the command stays disabled unless an earlier check enabled it.
                    if (result != null && !result.IsCanceled && result.IsCompleted && !result.IsFaulted)
                    {
                        // The continuation may run off the UI thread, so the flag is set through
                        // the synchronization context.
                        SendToSynchronizationContext(() => { HasReleaseNotes = result.Result; });
                    }
                });
            }
            else
            {
                // Clearing both values also undoes the result of an earlier Start whose version
                // matched.
                ReleaseNotesUrl = null;
                HasReleaseNotes = false;
            }
        }

        private void OnDataModelChanged(object content)
        {
            if (content is DataModelEventArgs dataModelEventArgs)
            {
                SetProviderInfo(dataModelEventArgs.DataProvider.Description, DataProvider.DataProviderStatusConverter.ToShortString(dataModelEventArgs.DataProvider.Status));
            }
        }

        private void SetProviderInfo(string providerDescription, string providerStatus)
        {
            // Each line is a localized label, a tab and a colon before the value, so status text X
            // displays as the Status label, a tab, then ": X".
            ProviderDescription = StringResources.Provider + "\t: " + providerDescription;
            ProviderStatus = StringResources.Status + "\t: " + providerStatus;
        }

        private void ShowReleaseNotes()
        {
            WebUtils.OpenUrlInBrowser(ReleaseNotesUrl);
        }
    }
}
