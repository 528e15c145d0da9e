/*
 * Drives the main window's title bar. Bindable properties mirror the login state, the active data
 * provider's name and status, and whether the window is maximized. Commands cover login and
 * logout, help, about, the two menus and window sizing. Login state arrives through the
 * authentication manager's AuthenticationChanged event. Provider data arrives through
 * DataModelChangedEvent and the two self-update events, and each of these ends in SetProviderInfo.
 * Window hooks wait until the application first activates with a MainWindow present. From then on,
 * state changes update IsWindowMaximized, and closing stores the window geometry in user settings.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Autofac;
using log4net;
using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;
using Zenlelio.Micro.SuiteInstaller.Base.Settings;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Service;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public sealed class MainWindowBarVm : ViewModelBase
    {
        #region private members

        private readonly IAuthenticationManager authenticationManager;
        private readonly IDataModelService dataModelService;
        private readonly IUserSettings userSettings;
        private readonly ISelfUpdateService selfUpdateService;
        private readonly string appLogoName;

        #endregion private members

        #region Constructor

        public MainWindowBarVm(INavigationService navigationService, IAuthenticationManager authenticationManager, IDataModelService dataModelService, IUserSettings userSettings, ISelfUpdateService selfUpdateService)
        {
            this.authenticationManager = authenticationManager;
            this.dataModelService = dataModelService;
            this.userSettings = userSettings;
            this.selfUpdateService = selfUpdateService;
            this.authenticationManager.AuthenticationChanged += OnAuthenticationChanged;
            // The handler is called once by hand after subscribing, so IsLoggedIn and LoginName
            // are correct before any AuthenticationChanged event fires; a null sender is fine
            // because the handler never reads it.
            OnAuthenticationChanged(null, new AuthenticationEventArgs(authenticationManager.IsAuthenticated, authenticationManager.AuthenticatedUser));

            // ThreadOption.PublisherThread runs these handlers on whatever thread publishes the
            // event. Both self-update events share one handler, which rereads ActiveProvider
            // because these events carry no provider.
            GetEvent<DataModelChangedEvent>().Subscribe(OnDataModelChanged, ThreadOption.PublisherThread);
            GetEvent<SelfUpdateRequiredEvent>().Subscribe(OnSelfUpdateChanged, ThreadOption.PublisherThread);
            GetEvent<SelfUpdatePostponedEvent>().Subscribe(OnSelfUpdateChanged, ThreadOption.PublisherThread);

            // The task from StartAuthenticationAsync is neither awaited nor observed; the result
            // only reaches this view model through AuthenticationChanged.
            LoginCommand = new RelayCommand(_ => this.authenticationManager.StartAuthenticationAsync());
            LogoutCommand = new RelayCommand(_ => Logout());
            ShowUserGuideCommand = new RelayCommand(_ => OpenUserGuide("904|MainMenu"));
            ShowAboutDialogCommand = new RelayCommand(_ => navigationService.NavigateTo("AboutWindowViewModel"));
            // With no running WPF Application the window hooks never attach, so IsWindowMaximized
            // stays false and window settings are not saved on close.
            if (Application.Current is not null)
                Application.Current.Activated += OnApplicationActivated;

            MinimizeWindowCommand = new RelayCommand(_ => SetWindowState(WindowState.Minimized));
            MaximizeWindowCommand = new RelayCommand(_ => SetWindowState(WindowState.Maximized));
            RestoreWindowCommand = new RelayCommand(_ => SetWindowState(WindowState.Normal));
            // The null-conditional makes Close a no-op when no main window exists.
            CloseWindowCommand = new RelayCommand(_ => Application.Current.MainWindow?.Close());

            SetProviderInfo(dataModelService.ActiveProvider);

            appLogoName = ApplicationEnvironment.GetAppLogoName();

            ToggleUserMenuCommand = new RelayCommand(_ => ToggleUserMenu());
            ToggleHelpMenuCommand = new RelayCommand(_ => ToggleHelpMenu());

            ShowUserMenu = false;
            ShowHelpMenu = false;
        }
        #endregion Constructor
        #region public interface

        #region commands

        public ICommand LoginCommand { get; }
        public ICommand LogoutCommand { get; }
        public ICommand ShowUserGuideCommand { get; }
        public ICommand ShowAboutDialogCommand { get; }
        public ICommand MinimizeWindowCommand { get; }
        public ICommand MaximizeWindowCommand { get; }
        public ICommand RestoreWindowCommand { get; }
        public ICommand CloseWindowCommand { get; }
        public ICommand ToggleUserMenuCommand { get; }
        public ICommand ToggleHelpMenuCommand { get; }
        #endregion commands

        /// <summary>
        /// Icon, Title and the two mode flags are computed on every read and raise no change
        /// notification themselves. OnDataModelChanged raises it for the mode flags.
        /// </summary>
        public ImageSource Icon => ExternalCommands.RetrieveZenlelioLogo(appLogoName).Source;

        public string Title => ApplicationEnvironment.GetDisplayName();

        public bool IsExpertModeEnabled => userSettings.ExpertMode;

        public bool IsOutOfSupportModeEnabled => userSettings.ShowOutOfSupportProducts;

        public string ProviderName
        {
            get => GetProperty(() => ProviderName);
            private set => SetProperty(() => ProviderName, value);
        }

        public string ProviderStatus
        {
            get => GetProperty(() => ProviderStatus);
            private set => SetProperty(() => ProviderStatus, value);
        }

        public bool IsLocalProvider
        {
            get => GetProperty(() => IsLocalProvider);
            private set => SetProperty(() => IsLocalProvider, value);
        }

        public bool IsZenlelioProvider
        {
            get => GetProperty(() => IsZenlelioProvider);
            private set => SetProperty(() => IsZenlelioProvider, value);
        }

        public string LoginName
        {
            get => GetProperty(() => LoginName);
            private set => SetProperty(() => LoginName, value);
        }

        public string ZenlelioIdInstance => authenticationManager.ZenlelioIdInstance;

        public bool IsLoggedIn
        {
            get => GetProperty(() => IsLoggedIn);
            private set => SetProperty(() => IsLoggedIn, value);
        }

        public bool IsWindowMaximized
        {
            get => GetProperty(() => IsWindowMaximized);
            private set => SetProperty(() => IsWindowMaximized, value);
        }

        /// <summary>
        /// The setter is public so the view can close the menu through its binding as well as
        /// through the toggle command.
        /// </summary>
        public bool ShowUserMenu
        {
            get => GetProperty(() => ShowUserMenu);
            set => SetProperty(() => ShowUserMenu, value);
        }

        public bool ShowHelpMenu
        {
            get => GetProperty(() => ShowHelpMenu);
            set => SetProperty(() => ShowHelpMenu, value);
        }
        #endregion public interface

        #region private methods

        private void OnAuthenticationChanged(object sender, AuthenticationEventArgs e)
        {
            IsLoggedIn = e.IsAuthenticated;
            // LoginName is cleared to null whenever the event reports not authenticated, even if
            // it carries a user name.
            LoginName = IsLoggedIn ? e.AuthenticatedUser : null;
        }

        /// <summary>
        /// The payload arrives untyped; anything other than DataModelEventArgs is ignored.
        /// </summary>
        private void OnDataModelChanged(object eventInformation)
        {
            if (eventInformation is DataModelEventArgs args)
            {
                SetProviderInfo(args.DataProvider);
                RaisePropertiesChanged(nameof(IsExpertModeEnabled));
                RaisePropertiesChanged(nameof(IsOutOfSupportModeEnabled));
            }
        }

        private void OnSelfUpdateChanged()
        {
            SetProviderInfo(dataModelService.ActiveProvider);
        }

        private void SetProviderInfo(IDataProvider dataProvider)
        {
            // Here ! applies to the nullable IsLocal, so a null provider gives null, which is not
            // true. The branch therefore only fires for a non-null, non-local provider while
            // self-update is postponed. Such a provider is then treated as unknown.
            if (selfUpdateService.IsSelfUpdatePostponed && !dataProvider?.IsLocal == true)
            {
                dataProvider = null; // don't relate on provider status of the offered package!
            }

            // A null provider, including one cleared above, shows as Unknown, not local and not
            // the built-in Zenlelio provider.
            ProviderName = dataProvider?.Description ?? StringResources.Unknown;
            IsLocalProvider = dataProvider?.IsLocal == true;
            IsZenlelioProvider = dataProvider?.IsBuildIn == true && dataProvider.IsZenlelio;

            // Status maps as follows: null or Unknown gives Unknown; OK with HasError false gives
            // Connected; OK with HasError true, or any other status, gives Error.
            ProviderStatus = dataProvider == null || dataProvider.Status == DataProviderStatus.Unknown
                ? StringResources.Unknown
                : dataProvider.Status == DataProviderStatus.OK && !dataProvider.HasError ? StringResources.Connected : StringResources.Error;
        }

        private void Logout()
        {
            authenticationManager.Logout();
        }

        /// <summary>
        /// Activated can fire before MainWindow is assigned, so the handler stays subscribed until
        /// a window exists. It then unsubscribes, so the window hooks are added only once.
        /// </summary>
        private void OnApplicationActivated(object? sender, EventArgs e)
        {
            if (Application.Current.MainWindow is not null)
            {
                Application.Current.Activated -= OnApplicationActivated;
                Application.Current.MainWindow.StateChanged += OnMainWindowStateChanged;
                Application.Current.MainWindow.Closing += OnMainWindowClosing;
                // The handler is called by hand to pick up a window that is already maximized when
                // the hooks attach.
                OnMainWindowStateChanged(null, EventArgs.Empty);
            }
        }

        // ReSharper disable once UnusedParameter.Local
        private void OnMainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WindowSettings windowSettings = new WindowSettings(Application.Current.MainWindow.Left, Application.Current.MainWindow.Top, Application.Current.MainWindow.Width, Application.Current.MainWindow.Height)
            {
                State = Application.Current.MainWindow.WindowState,
            };

            // The saved geometry is what MainWindowViewModel.RestoreWindowSettings reads back on
            // the next start.
            userSettings.WindowSettings = windowSettings;
        }

        private void OnMainWindowStateChanged(object sender, EventArgs e)
        {
            // With no main window the comparison is against null, which gives false.
            IsWindowMaximized = Application.Current.MainWindow?.WindowState == WindowState.Maximized;
        }

        private void SetWindowState(System.Windows.WindowState windowState)
        {
            if (Application.Current.MainWindow is not null)
                Application.Current.MainWindow.WindowState = windowState;
        }

        private void ToggleUserMenu()
        {
			ShowUserMenu = !ShowUserMenu;
        }

        private void ToggleHelpMenu()
        {
			ShowHelpMenu = !ShowHelpMenu;
		}
		#endregion private methods
	}
}
