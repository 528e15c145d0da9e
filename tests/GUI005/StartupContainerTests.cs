using System.Reflection;
using Autofac;
using Autofac.Core;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Tests.GUI005;

// The service locator is static: tests that set it run one at a time, after the others.
[CollectionDefinition("GUI005", DisableParallelization = true)]
public class GUI005Collection
{
}

[Collection("GUI005")]
public class StartupContainerTests
{
    // Services whose creation runs WPF code (PresentationFramework, PresentationCore, WindowsBase),
    // which does not exist where the tests run: the user settings read WindowSettings, whose
    // state is a WPF WindowState, and view models call CommandManager or Application.
    private static readonly string[] WpfBound =
    {
        "AboutWindowViewModel", "CommonMenuVm", "IAuthenticationManager", "ICustomizationManager",
        "IDataModelService", "IDataProviderManager", "IDataProviderManagerMaintenance",
        "IDownloadCacheService", "IFileProviderFactory", "IHistoryService", "IInstalledProductsManager",
        "IInstallParameterManager", "ILocalizeManager", "InstallParameterViewModel", "InstallTabViewModel",
        "IOfflineDbService", "IOfflineRepositoryPackageFilterService", "IPackagePreparationService",
        "IPersistenceManager", "IPredictiveAnalyticsClient", "IRebootService", "ISelfUpdateService",
        "IStartupLicenseManager", "ISystemReportService", "IUserSettings", "MainWindowBarVm",
        "MainWindowViewModel", "OfflineModeViewModel", "PackageSourceEditVm", "ProgressViewModel",
        "SelfUpdateViewModel", "SettingsViewModel", "SoftwareConfigurationViewModel",
        "UninstallTabViewModel", "UpdateTabViewModel"
    };

    // Services whose constructors reach a Windows host: msi.dll (Windows Installer) and
    // System.DirectoryServices.
    private static readonly string[] WindowsHostBound =
    {
        "IMsiEngine", "ITelemetryClient", "LicenseInfoVm"
    };

    // ConfigureApplication names WPF types (Application, DispatcherUnhandledExceptionEventArgs), so
    // it cannot run here; its two steps that build the container are taken as it takes them:
    // RegisterComponents, then the service locator gets the container.
    private static IContainer BuildContainer()
    {
        var handler = new StartupHandler();
        typeof(StartupHandler).GetMethod("RegisterComponents", BindingFlags.Instance | BindingFlags.NonPublic)!
                              .Invoke(handler, new object[] { false, false });
        ServiceLocator.SetContainer(handler.Container);
        return handler.Container;
    }

    private static bool Is<T>(Exception e, Func<T, bool> match) where T : Exception
    {
        for (; e != null; e = e.InnerException)
        {
            if (e is T t && match(t))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsWpfMissing(Exception e) =>
        Is<FileNotFoundException>(e, f => f.FileName is { } n && (n.StartsWith("PresentationFramework") || n.StartsWith("PresentationCore") || n.StartsWith("WindowsBase")));

    private static bool IsWindowsHost(Exception e) =>
        Is<DllNotFoundException>(e, d => d.Message.Contains("msi.dll")) || Is<PlatformNotSupportedException>(e, p => p.Message.Contains("DirectoryServices"));

    [Fact]
    public void Container_of_StartupHandler_resolves_every_registered_service()
    {
        IContainer container = BuildContainer();
        var failures = new List<string>();
        var wpf = new List<string>();
        var host = new List<string>();

        foreach (IComponentRegistration registration in container.ComponentRegistry.Registrations)
        {
            // Each constructor parameter is registered, or given by the registration (the bool
            // flags, PersistenceManager's rootDir and programName).
            Type implementation = registration.Activator.LimitType;
            if (implementation.Assembly.GetName().Name!.StartsWith("Zenlelio") &&
                !implementation.GetConstructors().Any(c => c.GetParameters().All(p => p.ParameterType == typeof(bool) || p.ParameterType == typeof(string) || container.IsRegistered(p.ParameterType))))
            {
                failures.Add($"{implementation.Name}: no constructor whose parameters are all registered");
            }

            foreach (TypedService service in registration.Services.OfType<TypedService>())
            {
                // A fresh container for each service, so singletons half made by an earlier
                // failure do not hide or cause the next one.
                IContainer fresh = BuildContainer();
                try
                {
                    Assert.NotNull(fresh.Resolve(service.ServiceType));
                }
                catch (Exception e) when (IsWpfMissing(e) && !Is<DependencyResolutionException>(e, d => d.Message.Contains("Cannot resolve parameter")))
                {
                    wpf.Add(service.ServiceType.Name);
                }
                catch (Exception e) when (IsWindowsHost(e))
                {
                    host.Add(service.ServiceType.Name);
                }
                catch (Exception e)
                {
                    failures.Add($"{service.ServiceType.Name}: {e.GetBaseException().Message}");
                }
            }
        }

        // Only the listed services may fail, and only for the listed reason.
        Assert.Empty(failures);
        Assert.Empty(wpf.Except(WpfBound));
        Assert.Empty(host.Except(WindowsHostBound));
    }
}
