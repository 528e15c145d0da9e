/*
 * Prepares the command-line installer to run and then passes the arguments on to
 * CommandLineHandler. It loads log4net settings from an embedded resource and hooks process-wide
 * exception events so they get logged. It builds an Autofac container of managers and services,
 * publishes it through ServiceLocator, and restores the saved login state into the shared
 * IUserSettings singleton. ConfigureApplication must run before ProcessCommandLine, because the
 * handler's cleanup resolves IUserSettings through ServiceLocator.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using DotNetWindowsRegistry;
using log4net.Config;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Settings;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core;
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
using Zenlelio.Micro.SuiteInstaller.Core.Win32;
using Microsoft.Extensions.Configuration;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
    public class CLIBootstrapper
    {
        private static readonly ILog logger = Core.Log4NetWrapper.GetLogger(typeof(CLIBootstrapper));

        /// <summary>
        /// Set only by RegisterComponents, so it stays null until ConfigureApplication has run.
        /// </summary>
        public IContainer Container { get; private set; }

        /// <summary>
        /// Each call creates a new handler and returns its result code unchanged.
        /// </summary>
        public async Task<ResultCode> ProcessCommandLine(string[] args)
        {
            CommandLineHandler cmdLineHandler = new CommandLineHandler();
            return await cmdLineHandler.ProcessCommandLine(args);
        }

        public void ConfigureApplication()
        {
            // The configuration comes from a resource embedded in the entry assembly; when either
            // the assembly or the resource is missing, the XML configuration step is skipped.
            Stream? logConfigStream = Assembly.GetEntryAssembly()?.GetManifestResourceStream("MISADEX.App.config");

            if (logConfigStream != null)
                XmlConfigurator.Configure(logConfigStream);

            // The version is read from the assembly that defines IUserSettings, not from the entry
            // assembly; when it is null, the interpolated log line shows empty parentheses.
            Version? assemblyVersion = Assembly.GetAssembly(typeof(IUserSettings))
                                              ?.GetName().Version;

            logger.Info($"Starting Microscopy Installer ({assemblyVersion})");

            // These handlers only log: they neither set Handled nor call SetObserved, so the
            // runtime's default outcome for each exception is unchanged.
            AppDomain.CurrentDomain.UnhandledException += OnGlobalExceptionhandler;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            // The dispatcher hook is attached only when a WPF Application object exists in this
            // process.
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;

            // The same root folder is given to the container's PersistenceManager registration and
            // to the PersistenceManager created directly below.
            string rootDir = PathExtension.JoinPath(PathExtension.GetFolder(Environment.SpecialFolder.CommonApplicationData), "Selmenex Zenlelio\\MicroscopyInstaller");

            // Register components
            RegisterComponents(rootDir, false);
            // Published right after the build so that static lookups, such as the handler's
            // cleanup of IUserSettings, resolve from this container.
            ServiceLocator.SetContainer(Container);

            // Resolving the manager creates the singleton and runs its Initialize through
            // OnActivated before the last-used culture is applied.
            ILocalizeManager localizeManager = Container.Resolve<ILocalizeManager>();
            localizeManager.ApplyLastUsedCulture(true);

            IFileSystemEx fileSystem = Container.Resolve<IFileSystemEx>();
            // This instance is constructed directly with the program name
            // "ZenlelioMicroscopyInstaller", separate from the container singleton registered as
            // "MISADEX". Only its authentication token and last login date are used.
            var loadedSettings = new PersistenceManager(rootDir, "ZenlelioMicroscopyInstaller", fileSystem).ReadUserSettings();

            var userSettings = Container.Resolve<IUserSettings>();
            userSettings.AuthenticationToken = loadedSettings.AuthenticationToken;
            userSettings.LastLoginDate       = loadedSettings.LastLoginDate;
        }

        /// <summary>
        /// downloadOnly becomes the bool constructor argument of SettingsManager;
        /// ConfigureApplication always passes false.
        /// </summary>
        private void RegisterComponents(string rootDir, bool downloadOnly)
        {
            // appsettings.json is looked up beside the application's base directory, not the
            // current working directory. Because the file is not marked optional, Build throws if
            // it is absent.
            string basePath = AppDomain.CurrentDomain.BaseDirectory;

            logger.Info("Reading app settings ...");

            // the builder
            var configurationBuilder = new ConfigurationBuilder()
                          .SetBasePath(basePath)
                          .AddJsonFile($"appsettings.json")
                          .AddUserSecrets<CLIBootstrapper>();

            // read the configuration
            var configuration = configurationBuilder.Build();

            // read values from appsettings.json file
            var secretClientKeyValue = configuration["AuthenticationManager:ClientSecret"];

            logger.Info("Registering Autofac components ...");

            // set up Autofac
            var containerBuilder = new ContainerBuilder();
            // No lifetime is given, so Autofac's default applies and every resolve produces a new
            // FileSystemEx, under either interface.
            containerBuilder.RegisterType<FileSystemEx>()
                            .As<System.IO.Abstractions.IFileSystem>()
                            .As<IFileSystemEx>();

            containerBuilder.RegisterType<WindowsRegistry>()
                            .As<IRegistry>();

            containerBuilder.RegisterType<Core.PostInstallationConfiguration.ProcessEx>()
                            .As<IProcess>();

            containerBuilder.RegisterType<ProxyEnabledHttpClient>();

            // AutoActivate makes the container create this singleton and run Initialize while
            // Build executes. The other singletons are created on first resolve.
            containerBuilder.RegisterType<LicenseManager>()
                            .As<Core.Interface.ILicenseManager>()
                            .SingleInstance()
                            .OnActivated(e => { e.Instance.Initialize(); })
                            .AutoActivate();

            // These parameters are matched by constructor parameter name, so renaming rootDir or
            // programName in PersistenceManager breaks resolution.
            containerBuilder.RegisterType<PersistenceManager>()
                            .WithParameter("rootDir", rootDir)
                            .WithParameter("programName", "MISADEX")
                            .As<IPersistenceManager>()
                            .SingleInstance()
                            .OnActivated(e => { e.Instance.Initialize(); });

            // As a SingleInstance registered under two interfaces, it hands back one shared object
            // for both.
            containerBuilder.RegisterType<DataProviderManager>()
                            .As<IDataProviderManager>()
                            .As<IDataProviderManagerMaintenance>()
                            .SingleInstance()
                            .OnActivated(e => { e.Instance.Initialize(); });

            containerBuilder.RegisterType<InstalledProductsManager>()
                            .As<IInstalledProductsManager>()
                            .SingleInstance()
                            .OnActivated(e => { e.Instance.Initialize(); });

            containerBuilder.RegisterType<LocalizeManager>()
                            .As<ILocalizeManager>()
                            .SingleInstance()
                            .OnActivated(e => { e.Instance.Initialize(); });
            containerBuilder.RegisterType<CustomizationManager>()
                            .As<ICustomizationManager>()
                            .SingleInstance()
                            .OnActivated(e => { e.Instance.Initialize(); });

            // The client secret is matched to the constructor by type as its string argument. It
            // is null when neither appsettings.json nor user secrets contain
            // AuthenticationManager:ClientSecret; user secrets override the JSON value, since
            // later sources win.
            containerBuilder.RegisterType<AuthenticationManager>()
                            .WithParameter(new TypedParameter(typeof(string), secretClientKeyValue))
                            .As<IAuthenticationManager>()
                            .SingleInstance()
                            .OnActivated(e => { e.Instance.Initialize(); });

            // This singleton is the IUserSettings that ConfigureApplication fills with the saved
            // login and that the handler clears after each command.
            containerBuilder.RegisterType<SettingsManager>()
                            .WithParameter(new TypedParameter(typeof(bool), downloadOnly))
                            .As<IUserSettings>()
                            .SingleInstance()
                            .OnActivated(e => { e.Instance.Initialize(); });

            containerBuilder.RegisterType<InstallParameterManager>()
                            .As<IInstallParameterManager>()
                            .SingleInstance()
                            .OnActivated(e => { e.Instance.Initialize(); });

            containerBuilder.RegisterType<InstallParameterPreparationService>()
                            .As<IInstallParameterPreparationService>()
                            .SingleInstance();

            containerBuilder.RegisterType<Log4NetLoggingService>()
                            .As<ILoggingService>()
                            .SingleInstance();

            containerBuilder.RegisterType<HistoryService>()
                            .As<IHistoryService>()
                            .SingleInstance();
            containerBuilder.RegisterType<PackagePreparationService>()
                            .As<IPackagePreparationService>()
                            .SingleInstance();

            containerBuilder.RegisterType<DataModelService>()
                            .As<IDataModelService>()
                            .SingleInstance();

            containerBuilder.RegisterType<SelfUpdateService>()
                            .As<ISelfUpdateService>()
                            .SingleInstance();

            containerBuilder.RegisterType<ConfigurationService>()
                            .As<IConfigurationService>()
                            .SingleInstance();

            containerBuilder.RegisterType<CommandLineResolverService>()
                            .As<ICommandLineResolverService>()
                            .SingleInstance();

            containerBuilder.RegisterType<ProgressItemStateService>()
                            .As<IProgressItemStateService>()
                            .SingleInstance();

            // Public settable properties are injected after construction, with circular references
            // allowed, so this service and services that depend on it can refer to each other.
            containerBuilder.RegisterType<OfflineDbService>()
                            .As<IOfflineDbService>()
                            .SingleInstance()
                            .PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies);

            containerBuilder.RegisterType<OfflineRepositoryPackageFilterService>()
                            .As<IOfflineRepositoryPackageFilterService>()
                            .SingleInstance();

            // The factories have no lifetime set, so each resolve builds a fresh factory.
            containerBuilder.RegisterType<Core.Tasks.TaskFactory>()
                            .As<ITaskFactory>();

            containerBuilder.RegisterType<FileLoaderFactory>()
                            .As<IFileLoaderFactory>();

            containerBuilder.RegisterType<FileProviderFactory>()
                            .As<IFileProviderFactory>();

            containerBuilder.RegisterType<HttpClientFactory>()
                            .As<IHttpClientFactory>();

            containerBuilder.RegisterType<PathHandlerFactory>()
                            .As<IPathHandlerFactory>();

            containerBuilder.RegisterType<WindowsRestartHelper>()
                            .As<IWindowsRestartHelper>()
                            .SingleInstance();

            containerBuilder.RegisterType<RebootService>()
                            .As<IRebootService>()
                            .SingleInstance();

            containerBuilder.RegisterType<Core.DownloadService.DownloadService>()
                            .As<IDownloadService>()
                            .SingleInstance();

            containerBuilder.RegisterType<DownloadCacheService>()
                            .As<IDownloadCacheService>()
                            .SingleInstance();

            // The literal true goes to the constructor's bool parameter. Per-lifetime-scope
            // instances resolved from the root container behave as one instance for that root.
            containerBuilder.RegisterType<AppInsightsClient>()
                            .WithParameter(new TypedParameter(typeof(bool), true))
                            .As<ITelemetryClient>()
                            .InstancePerLifetimeScope();

            containerBuilder.RegisterType<PredictiveAnalyticsClient>()
                            .As<IPredictiveAnalyticsClient>()
                            .SingleInstance();

            containerBuilder.RegisterType<MsiEngine>()
                            .As<IMsiEngine>()
                            .InstancePerLifetimeScope();

            containerBuilder.RegisterType<EventBus>()
                            .As<IEventBus>()
                            .InstancePerLifetimeScope();

            containerBuilder.RegisterType<HaspKeyReader>()
                            .As<IHaspKeyReader>()
                            .InstancePerLifetimeScope();

            containerBuilder.RegisterType<HaspApi>()
                            .As<IHaspApi>()
                            .InstancePerLifetimeScope();

            containerBuilder.RegisterType<HaspApiHelper>()
                            .As<IHaspApiHelper>()
                            .InstancePerLifetimeScope();

            // Building also auto-activates LicenseManager here, so its Initialize runs before
            // ServiceLocator is set.
            this.Container = containerBuilder.Build();
        }

        private void OnGlobalExceptionhandler(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; the cast then yields null and only the
            // message is logged.
            logger.Error("OnGlobalExceptionhandler(): Application threw a global unhandled exception.", e.ExceptionObject as Exception);
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            logger.Error("OnDispatcherUnhandledException(): Application threw a dispatcher unhandled exception.", e.Exception);
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            logger.Error("OnUnobservedTaskException(): Application threw a unobserved task unhandled exception.", e.Exception);
        }
    }
}
