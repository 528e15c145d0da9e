/*
 * Prepares and starts the installer's WPF front end. ConfigureApplication hooks the AppDomain,
 * TaskScheduler and optional dispatcher exception events to logging and, for the last two,
 * telemetry. It then builds the Autofac container and stores it in Container, hands that container
 * to ServiceLocator, and applies the last used culture. StartUI then reads Container to resolve
 * the main view model, show the window, run the license dialog and report the start to telemetry.
 * ConfigureApplication must run first, because StartUI throws while Container is still null.
 */
using Autofac;
using log4net;
using System;
using System.IO.Abstractions;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;
using Zenlelio.Micro.SuiteInstaller.Core.Customization;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using Zenlelio.Micro.SuiteInstaller.Core.DownloadService;
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Managers;
using Zenlelio.Micro.SuiteInstaller.Core.Msi;
using Zenlelio.Micro.SuiteInstaller.Core.PostInstallationConfiguration;
using Zenlelio.Micro.SuiteInstaller.Core.Service;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;
using Zenlelio.Micro.SuiteInstaller.Core.Views;
using Zenlelio.Micro.SuiteInstaller.Core.Win32;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using IFileSystem = System.IO.Abstractions.IFileSystem;
using HttpClientFactory = Zenlelio.Micro.SuiteInstaller.Base.HttpClientFactory;
using LocalizeManager = Zenlelio.Micro.SuiteInstaller.Core.Managers.LocalizeManager;
using TaskFactory = Zenlelio.Micro.SuiteInstaller.Core.Tasks.TaskFactory;

namespace Zenlelio.Micro.SuiteInstaller.Core
{
    public class StartupHandler
    {
        /// <summary>
        /// One static logger is shared by all instances and used by every handler and setup step
        /// below.
        /// </summary>
        private static readonly ILog logger = Log4NetWrapper.GetLogger(typeof(StartupHandler));

        /// <summary>Container for dependency injection</summary>
        public IContainer Container { get; private set; }

        /// <summary>
        /// The exception hooks are attached before the container is built, so a failure later in
        /// this method that nobody catches still reaches OnGlobalExceptionHandler.
        /// </summary>
        public void ConfigureApplication(Application application, bool bypassZenlelioId, bool downloadOnly)
        {
            logger.Info($"Starting Microscopy Installer ({ApplicationEnvironment.GetVersion()})");

            AppDomain.CurrentDomain.UnhandledException += OnGlobalExceptionHandler;

            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            // With a null application only the AppDomain and task hooks are attached, and
            // dispatcher exceptions are not routed to this class.
            if (application != null)
            {
                application.DispatcherUnhandledException += OnDispatcherUnhandledException;
            }

            // Building the container already creates LicenseManager and runs its Initialize,
            // because that registration is auto-activated.
            RegisterComponents(bypassZenlelioId, downloadOnly);

            // This must follow RegisterComponents, since Container is null until the build
            // finishes.
            ServiceLocator.SetContainer(Container);

            // ensure loc manager is enabled
            Container.Resolve<ILocalizeManager>().ApplyLastUsedCulture(false);
        }

        /// <summary>
        /// Fails fast without a container. Every later error is caught, logged and reported, and
        /// the caller gets no sign that startup failed.
        /// </summary>
        public void StartUI()
        {
            if (Container == null)
            {
                throw new InvalidOperationException("ConfigureApplication must be called before starting the UI");
            }

            try
            {
                // Resolved from the root container, so its InstancePerLifetimeScope registration
                // yields a single shared instance for the process.
                MainWindowViewModel mainWindowViewModel = Container.Resolve<MainWindowViewModel>();
                // DataContext is set in the initializer, so bindings see the view model before the
                // window is shown.
                MainWindowView mainWindowView = new MainWindowView()
                {
                    DataContext = mainWindowViewModel
                };

                // Exceptions from the window, the license dialog or telemetry all end in the catch
                // below instead of propagating.
                InitiateApplication(mainWindowView);
            }
            catch (Exception ex)
            {
                logger.Error("Microscopy Installer threw an exception.", ex);
                TelemetryHelper.ReportException(ex);
            }
        }

        /// <summary>
        /// Shows the main window and the license agreement.
        /// </summary>
        /// <param name="mainWindowView">Main window view.</param>
        private void InitiateApplication(MainWindowView mainWindowView)
        {
            logger.Info("Microscopy Installer started successfully.");

            // The main window is shown before the license dialog. A declined license only skips
            // the telemetry below and does not close the window.
            mainWindowView.Show();

            // The first resolve of StartupLicenseManager also runs its Initialize through the
            // OnActivated hook registered in RegisterComponents.
            if (!Container.Resolve<IStartupLicenseManager>().ShowLicenseAgreementDialog())
            {
                // License could not be accepted
                return;
            }

            // Initialize telemetry report
            ILocalizeManager localizeManager = Container.Resolve<ILocalizeManager>();
            // Resolving the singleton here triggers its Initialize(false) if nothing has resolved
            // it yet.
            IAuthenticationManager authenticationManager = Container.Resolve<IAuthenticationManager>();
            IInstallParameterManager installParameterManager = Container.Resolve<IInstallParameterManager>();

            // The email is read as the authentication manager currently holds it and is sent
            // unchanged with the culture.
            string userEmail = authenticationManager.AuthenticatedUserEmail;
            TelemetryHelper.ReportMISADEXStart(localizeManager.CurrentCulture, userEmail);
        }

        /// <summary>
        /// Uses Autofac's default per-dependency lifetime unless SingleInstance or
        /// InstancePerLifetimeScope is given. Managers with OnActivated run Initialize once, when
        /// their single instance is first created.
        /// </summary>
        private void RegisterComponents(bool bypassZenlelioId, bool downloadOnly)
        {
            logger.Info("Registering Autofac components ...");
            ContainerBuilder containerBuilder = new ContainerBuilder();

            // With CommonApplicationData at C:\ProgramData this gives C:\ProgramData\Selmenex
            // Zenlelio\MicroscopyInstaller, which is shared by all users on the machine.
            string rootDir = PathExtension.JoinPath(PathExtension.GetFolder(Environment.SpecialFolder.CommonApplicationData), @"Selmenex Zenlelio\MicroscopyInstaller");

            // One registration serves both interfaces. With no lifetime set, each resolve creates
            // a new FileSystemEx.
            containerBuilder.RegisterType<FileSystemEx>().As<IFileSystem>().As<IFileSystemEx>();
            containerBuilder.RegisterType<DotNetWindowsRegistry.WindowsRegistry>().As<DotNetWindowsRegistry.IRegistry>();
            containerBuilder.RegisterType<ProcessEx>().As<IProcess>();
            // Registered only as its own type, so it can be resolved by the concrete class and not
            // by any interface.
            containerBuilder.RegisterType<ProxyEnabledHttpClient>();

            // AutoActivate makes Build create this singleton and call Initialize at once, instead
            // of waiting for the first resolve.
            containerBuilder.RegisterType<LicenseManager>().As<ILicenseManager>().SingleInstance().OnActivated(
                e => {
                    e.Instance.Initialize();
                }).AutoActivate();

            // rootDir and programName are matched by constructor parameter name. Renaming those
            // constructor parameters makes Autofac try to resolve plain strings instead.
            containerBuilder.RegisterType<PersistenceManager>().WithParameter("rootDir", rootDir)
                            .WithParameter("programName", "ZenlelioMicroscopyInstaller")
                            .As<IPersistenceManager>().SingleInstance().OnActivated(
                e =>
                {
                    e.Instance.Initialize();
                });
            // Both interfaces resolve to the same singleton, so the maintenance view and the
            // normal view share one state.
            containerBuilder.RegisterType<DataProviderManager>().As<IDataProviderManager>().As<IDataProviderManagerMaintenance>().SingleInstance().OnActivated(
                e =>
                {
                    e.Instance.Initialize();
                });
            containerBuilder.RegisterType<InstalledProductsManager>().As<IInstalledProductsManager>().SingleInstance().OnActivated(
                e =>
                {
                    e.Instance.Initialize();
                });

            containerBuilder.RegisterType<LocalizeManager>().As<ILocalizeManager>().SingleInstance().OnActivated(
                e =>
                {
                    e.Instance.Initialize();
                });

            containerBuilder.RegisterType<CustomizationManager>().As<ICustomizationManager>().SingleInstance().OnActivated(
                e =>
                {
                    e.Instance.Initialize();
                });

            // A TypedParameter of bool feeds bypassZenlelioId to every bool constructor parameter.
            // Initialize is always called with false here, whatever the flag is.
            containerBuilder.RegisterType<AuthenticationManager>().WithParameter(new TypedParameter(typeof(bool), bypassZenlelioId))
                            .As<IAuthenticationManager>().SingleInstance().OnActivated(
                e =>
                {
                    e.Instance.Initialize(false);
                });
            // downloadOnly reaches SettingsManager the same way, by type, through any bool
            // constructor parameter.
            containerBuilder.RegisterType<SettingsManager>().WithParameter(new TypedParameter(typeof(bool), downloadOnly)).As<IUserSettings>().SingleInstance().OnActivated(
                e =>
                {
                    e.Instance.Initialize();
                });

            containerBuilder.RegisterType<StartupLicenseManager>().As<IStartupLicenseManager>().SingleInstance().OnActivated(
                e =>
                {
                    e.Instance.Initialize();
                });

            // Like the other managers, Initialize runs only on first resolve, so their order of
            // initialization follows the order in which they are first needed.
            containerBuilder.RegisterType<InstallParameterManager>().As<IInstallParameterManager>().SingleInstance().OnActivated(
                e =>
                {
                    e.Instance.Initialize();
                });

            // Services
            containerBuilder.RegisterType<Log4NetLoggingService>().As<ILoggingService>().SingleInstance();
            // These service singletons have no activation hook, so they must be usable directly
            // after construction.
            containerBuilder.RegisterType<HistoryService>().As<IHistoryService>().SingleInstance();
            containerBuilder.RegisterType<PackagePreparationService>().As<IPackagePreparationService>().SingleInstance();
            containerBuilder.RegisterType<DataModelService>().As<IDataModelService>().SingleInstance();
            containerBuilder.RegisterType<SelfUpdateService>().As<ISelfUpdateService>().SingleInstance();
            containerBuilder.RegisterType<InstallParameterPreparationService>().As<IInstallParameterPreparationService>().SingleInstance();
            containerBuilder.RegisterType<OfflineRepositoryPackageFilterService>().As<IOfflineRepositoryPackageFilterService>().SingleInstance();
            containerBuilder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            containerBuilder.RegisterType<SystemReportService>().As<ISystemReportService>().SingleInstance();
            containerBuilder.RegisterType<ConfigurationService>().As<IConfigurationService>().SingleInstance();
            containerBuilder.RegisterType<CommandLineResolverService>().As<ICommandLineResolverService>().SingleInstance();
            containerBuilder.RegisterType<ProgressItemStateService>().As<IProgressItemStateService>().SingleInstance();
            // PropertiesAutowired also fills its settable public properties from the container, on
            // top of constructor injection.
            containerBuilder.RegisterType<OfflineDbService>().As<IOfflineDbService>().SingleInstance().PropertiesAutowired();

            // The factories have no lifetime set, so each consumer receives its own instance.
            containerBuilder.RegisterType<TaskFactory>().As<ITaskFactory>();
            containerBuilder.RegisterType<FileLoaderFactory>().As<IFileLoaderFactory>();
            containerBuilder.RegisterType<FileProviderFactory>().As<IFileProviderFactory>();
            containerBuilder.RegisterType<PathHandlerFactory>().As<IPathHandlerFactory>();
            containerBuilder.RegisterType<HttpClientFactory>().As<IHttpClientFactory>();

            // ViewModels
            containerBuilder.RegisterType<InstallTabViewModel>().InstancePerLifetimeScope();
            // View models are per lifetime scope. They are resolved from the root here, so each
            // acts as one shared instance unless a child scope is created.
            containerBuilder.RegisterType<UninstallTabViewModel>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<UpdateTabViewModel>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<OfflineModeViewModel>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<SettingsViewModel>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<LicenseViewModel>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<SoftwareConfigurationViewModel>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<InstallParameterViewModel>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<ProgressViewModel>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<SelfUpdateViewModel>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<AboutWindowViewModel>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<AcceptLicenseDialogVm>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<CommonMenuVm>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<MainWindowBarVm>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<MainWindowViewModel>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<PackageSourceEditVm>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<LicenseInfoVm>().InstancePerLifetimeScope();

            // Misc
            containerBuilder.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();
            // A single event bus instance is shared by everything that resolves IEventBus, so
            // subscribers and publishers meet on one object.
            containerBuilder.RegisterType<EventBus>().As<IEventBus>().SingleInstance();
            
            // Windows
            containerBuilder.RegisterType<WindowsRestartHelper>().As<IWindowsRestartHelper>().SingleInstance();
            containerBuilder.RegisterType<RebootService>().As<IRebootService>().SingleInstance();

            // Download service
            containerBuilder.RegisterType<DownloadService.DownloadService>().As<IDownloadService>().SingleInstance();
            containerBuilder.RegisterType<DownloadCacheService>().As<IDownloadCacheService>().SingleInstance();

            // Utilities
            containerBuilder.RegisterType<AppInsightsClient>().WithParameter(new TypedParameter(typeof(bool), false))
                            .As<ITelemetryClient>().SingleInstance();
            // The telemetry client above receives a fixed false for its bool constructor
            // parameter, unlike the manager flags passed in from the caller.
            containerBuilder.RegisterType<PredictiveAnalyticsClient>().As<IPredictiveAnalyticsClient>().SingleInstance();

            // Packager
            containerBuilder.RegisterType<MsiEngine>().As<IMsiEngine>().InstancePerLifetimeScope();

            // License / HASP
            containerBuilder.RegisterType<HaspKeyReader>().As<IHaspKeyReader>().InstancePerLifetimeScope();
            // The HASP key types are per lifetime scope, like the MSI engine above.
            containerBuilder.RegisterType<HaspApi>().As<IHaspApi>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<HaspApiHelper>().As<IHaspApiHelper>().InstancePerLifetimeScope();

            // After this call the registrations are fixed. The auto-activated LicenseManager has
            // been created and initialized by the time Build returns.
            this.Container = containerBuilder.Build();
        }

        /// <summary>
        /// Global Error Handler. Handles uncaught exceptions.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="ex">Exception args.</param>
        private void OnGlobalExceptionHandler(object sender, UnhandledExceptionEventArgs ex)
        {
            // ExceptionObject can be a non-Exception object. In that case the cast gives null and
            // only the message is logged. No telemetry is sent from this handler.
            logger.Error($"{nameof(OnGlobalExceptionHandler)}(): Application threw a global unhandled exception.", ex.ExceptionObject as Exception);
        }

        /// <summary>
        /// Handler for exceptions thrown by the main dispatcher.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ex">The exception.</param>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs ex)
        {
            // Handled is left unset, so WPF's default handling of the exception goes on after
            // logging and reporting.
            logger.Error($"{nameof(OnDispatcherUnhandledException)}(): Application threw a dispatcher unhandled exception.", ex.Exception);
            TelemetryHelper.ReportException(ex.Exception);
        }

        private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs ex)
        {
            // SetObserved is not called, so the runtime's escalation policy for unobserved task
            // exceptions still applies after logging.
            logger.Error($"{nameof(OnUnobservedTaskException)}(): Application threw a unobserved task unhandled exception.", ex.Exception);
            TelemetryHelper.ReportException(ex.Exception);
        }
    }
}
