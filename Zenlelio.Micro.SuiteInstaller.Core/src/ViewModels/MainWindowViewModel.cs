/*
 * Hosts the main window shell: it holds the title bar view model, the current page view model,
 * window position and size, and the title. Start resolves services, registers the named pages with
 * the navigation service, follows its current view model, and restores the saved window geometry.
 * The first navigation needs a pending license agreement to be accepted and the active provider to
 * have a known status. InitializeView and OnDataModelChanged each try it. NavigateToFirstView then
 * opens the self-update page, starts prerequisite installation, or opens the first regular view.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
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

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

public class MainWindowViewModel : ViewModelBase
{
	private static readonly ILog logger = LoggerFactory.GetLogger();


	#region Constructor

	/// <summary>
	/// The service fields stay null until Start runs, so the handlers and helpers below depend on
	/// Start having been called.
	/// </summary>
	public MainWindowViewModel(MainWindowBarVm mainWindowBarVm)
	{
		MainWindowBarVm = mainWindowBarVm;

		Title = string.Empty;
	}
	#endregion Constructor

	#region public interface

	public string Title
	{
		get => GetProperty(() => Title);
		private set => SetProperty(() => Title, value);
	}

	/// <summary>
	/// The position and size setters are public for two-way window binding; RestoreWindowSettings
	/// also writes them.
	/// </summary>
	public double Top
	{
		get => GetProperty(() => Top);
		set => SetProperty(() => Top, value);
	}

	public double Left
	{
		get => GetProperty(() => Left);
		set => SetProperty(() => Left, value);
	}

	public double Width
	{
		get => GetProperty(() => Width);
		set => SetProperty(() => Width, value);
	}

	public double Height
	{
		get => GetProperty(() => Height);
		set => SetProperty(() => Height, value);
	}

	public MainWindowBarVm MainWindowBarVm { get; }

	public ViewModelBase CurrentViewModel
	{
		get => GetProperty(() => CurrentViewModel);
		private set => SetProperty(() => CurrentViewModel, value);
	}
	#endregion

	#region public methods

	public override void Start()
	{
		base.Start();
		selfUpdateService = ServiceLocator.GetInstance<ISelfUpdateService>();
		navigationService = ServiceLocator.GetInstance<INavigationService>();
		licenseManager = ServiceLocator.GetInstance<ILicenseManager>();
		eventBus = ServiceLocator.GetInstance<IEventBus>();
		// Every navigation replaces CurrentViewModel, which the window displays.
		navigationService.CurrentViewModelChanged += (_, vm) => CurrentViewModel = vm;
		// These registration keys are the strings passed to NavigateTo, for example
		// "AboutWindowViewModel" from the title bar and "SelfUpdateViewModel" from
		// NavigateToFirstView.
		navigationService.Register("AboutWindowViewModel", ServiceLocator.GetInstance<AboutWindowViewModel>());
		navigationService.Register("OfflineModeViewModel", ServiceLocator.GetInstance<OfflineModeViewModel>());
		navigationService.Register("InstallParameterViewModel", ServiceLocator.GetInstance<InstallParameterViewModel>());
		navigationService.Register("ProgressViewModel", ServiceLocator.GetInstance<ProgressViewModel>());
		navigationService.Register("SelfUpdateViewModel", ServiceLocator.GetInstance<SelfUpdateViewModel>());
		navigationService.Register("SettingsViewModel", ServiceLocator.GetInstance<SettingsViewModel>());
		navigationService.Register("LicenseViewModel", ServiceLocator.GetInstance<LicenseViewModel>());
		navigationService.Register("SoftwareConfigurationViewModel", ServiceLocator.GetInstance<SoftwareConfigurationViewModel>());

		dataModelService = ServiceLocator.GetInstance<IDataModelService>();
		GetEvent<DataModelChangedEvent>().Subscribe(OnDataModelChanged, ThreadOption.PublisherThread);
		Title = GetTitle(dataModelService.ActiveProvider);
		startupLicenseManager = ServiceLocator.GetInstance<IStartupLicenseManager>();

		// If an agreement is pending, InitializeView is deferred until LicenseAgreed fires.
		if (!startupLicenseManager.IsLicenseAgreementPending)
		{
			InitializeView();
		}
		else
		{
			startupLicenseManager.LicenseAgreed += (_, _) => InitializeView();
		}

		// Licenses are reported again after prerequisite installation completes; the returned task
		// is not observed.
		eventBus.GetEvent<MisadexPrerequisitesInstallationCompletionEvent>().Subscribe(() => licenseManager.ReportLicensesAsync(), ThreadOption.PublisherThread);

		RestoreWindowSettings();
	}

    /// <summary>
    /// Creates the main window title string
    /// </summary>
    /// <param name="dataProvider">The Suite Installer's data provider available at the time the string is created.</param>
    /// <returns>Title of the main window (string).</returns>
    private static string GetTitle(IDataProvider dataProvider)
    {
        // A built-in or null provider leaves the bare display name. Any other provider appends
        // text such as " (Provider: <Description>, Status: <short status>)".
        var title = ApplicationEnvironment.GetDisplayName() ?? "";
        if (dataProvider is not null && !dataProvider.IsBuildIn)
        {
            title += $" (Provider: {dataProvider.Description}, Status: {dataProvider.Status.ToShortString()})";
        }

        return title;
    }

	private void OnDataModelChanged(DataModelEventArgs e)
	{
		Title = GetTitle(e.DataProvider);
		logger.Info($"OnDataModelChanged: Current view model is {navigationService.CurrentViewModel?.ToString() ?? "NULL"}.");
		// This retries the first navigation that InitializeView skipped while the provider status
		// was still Unknown. It does nothing once a view is shown or while the license agreement
		// is pending.
		if (navigationService.CurrentViewModel is null && !startupLicenseManager.IsLicenseAgreementPending)
		{
			// The event is handled on the publisher's thread, so navigation is marshalled to the
			// UI thread.
			InvokeFromUIThread(NavigateToFirstView);
		}
	}

	private void InitializeView()
	{
		if (ServiceLocator.GetInstance<IAuthenticationManager>().IsLoginSessionExpired)
		{
			MISADEXMessageBox.ShowDialog(StringResources.LoginSessionExpired, MessageBoxType.Info);
		}
		ServiceLocator.GetInstance<IRebootService>().CheckPendingRebootRequest();
		logger.Info($"InitializeView: Current view model is {navigationService.CurrentViewModel?.ToString() ?? "NULL"}; Active provider status is {dataModelService.ActiveProvider?.Status.ToString() ?? "NULL"}.");
		// The pattern needs a non-null ActiveProvider whose Status is not Unknown; otherwise
		// OnDataModelChanged performs the first navigation later.
		if (navigationService.CurrentViewModel is null && dataModelService.ActiveProvider is { Status: not DataProviderStatus.Unknown })
		{
			InvokeFromUIThread(NavigateToFirstView);
		}
	}

	private void NavigateToFirstView()
	{
		logger.Info("Navigating to first view");
		string viewName;
		string arg;
		// A required self-update that has not been postponed takes priority over every other first
		// view.
		if (selfUpdateService.IsSelfUpdateRequired && !selfUpdateService.IsSelfUpdatePostponed)
		{
			viewName = "SelfUpdateViewModel";
			arg = null;
		}
		else
		{
			// When UpdatePrerequisites returns true, navigation stops here and no view is opened.
			if (selfUpdateService.UpdatePrerequisites())
			{
				logger.Info("Installing prerequisites for MISADEX");
				return;
			}

			NavigationHelper.DetermineFirstView(out viewName, out arg);
			// License reporting runs on the thread pool and is not awaited, so it does not delay
			// the first view.
			Task.Run(licenseManager.ReportLicensesAsync);
		}

		// This guard keeps a view that was already set, through another path, from being replaced.
		if (navigationService.CurrentViewModel is null)
		{
			navigationService.NavigateTo(viewName, arg);
		}
	}

	private void RestoreWindowSettings()
	{
		IUserSettings userSettings = ServiceLocator.GetInstance<IUserSettings>();
		//Kürze des WorkArea Bereich, Windows 10 Anzeige Skalierung berücksichtigen
		double screenWidth = SystemParameters.FullPrimaryScreenWidth;
		double screenHeight = SystemParameters.FullPrimaryScreenHeight;
		Window window = Application.Current.MainWindow;
		Left = userSettings.WindowSettings.X;
		Top = userSettings.WindowSettings.Y;
		Width = userSettings.WindowSettings.Width;
		Height = userSettings.WindowSettings.Height;
		// With no stored position, the window opens centered at the default size, and any stored
		// size is overwritten.
		if (userSettings.WindowSettings.IsPositionZero())
		{
			CenterWindow(screenWidth, screenHeight);
		}
		else if (userSettings.WindowSettings.State == WindowState.Maximized)
		{
			window.WindowState = WindowState.Maximized;
		}
		else if (userSettings.WindowSettings.State == WindowState.Minimized)
		{
			// A window saved minimized reopens in the Normal state, centered at the default size.
			window.WindowState = WindowState.Normal;
			CenterWindow(screenWidth, screenHeight);
		}
		else
		{
			// Only a normal-state window keeps its stored bounds, clamped to the primary screen.
			AdjustWindowBoundsToScreen(screenWidth, screenHeight);
		}
	}

	private void CenterWindow(double screenWidth, double screenHeight)
	{
		Width = 1024.0;
		Height = 768.0;
		// On a 1920 by 1080 screen, this gives Left = (1920 - 1024) / 2 = 448 and Top = (1080 -
		// 768) / 2 = 156.
		Left = (screenWidth - Width) / 2.0;
		Top = (screenHeight - Height) / 2.0;
	}

	private void AdjustWindowBoundsToScreen(double screenWidth, double screenHeight)
	{
		// The size is reset first so the position checks below use the final width and height. For
		// example, on a 1920-wide screen with Left 1500 and Width 800, Left becomes 1120.
		if (Width > screenWidth)
		{
			Width = 1024.0;
		}
		if (Height > screenHeight)
		{
			Height = 768.0;
		}
		if (Left < 0.0)
		{
			Left = 0.0;
		}
		if (Left + Width > screenWidth)
		{
			Left = screenWidth - Width;
		}
		if (Top < 0.0)
		{
			Top = 0.0;
		}
		if (Top + Height > screenHeight)
		{
			Top = screenHeight - Height;
		}
	}
	#endregion public methods

	#region private members

	private ISelfUpdateService selfUpdateService;

	private INavigationService navigationService;

	private IDataModelService dataModelService;

	private IStartupLicenseManager startupLicenseManager;

	private ILicenseManager licenseManager;

	private IEventBus eventBus;

	#endregion private members
}
