using System.IO.Abstractions;
using Autofac;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Core.Customization;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Managers;
using Zenlelio.Micro.SuiteInstaller.Core.Service;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Tests.CoreData;

// The service locator is one static container, so these tests run alone, never beside others.
[CollectionDefinition("CoreData", DisableParallelization = true)]
public class CoreDataCollection
{
}

/// <summary>
/// The package database, data model and settings services, registered as StartupHandler and
/// CLIBootstrapper register them (same constructors, same Initialize calls), over a root folder of
/// the test's own. Windows hosts go through the interfaces the code has: a registry and an MSI
/// engine in memory. The user settings are held in memory: SettingsManager reads and writes
/// WindowSettings, which names WPF's WindowState, so it does not start here.
/// </summary>
internal sealed class CoreData : IDisposable
{
    public const string ProgramName = "ZenlelioMicroscopyInstaller";

    public string Root { get; } = Directory.CreateTempSubdirectory("coredata_").FullName;
    public TestUserSettings Settings { get; }
    public MemoryRegistry Registry { get; } = new();
    public MemoryMsiEngine Msi { get; } = new();
    public IContainer Container { get; }

    public CoreData(string programName = ProgramName)
    {
        Settings = new TestUserSettings(Root);
        var b = CoreServices.Builder(Root, programName, Settings, Registry, Msi);
        b.RegisterType<FileSystemEx>().As<IFileSystem>().As<IFileSystemEx>();
        b.RegisterType<DataProviderManager>().As<IDataProviderManager>().As<IDataProviderManagerMaintenance>().SingleInstance()
         .OnActivated(e => e.Instance.Initialize());
        b.RegisterType<LocalizeManager>().As<ILocalizeManager>().SingleInstance().OnActivated(e => e.Instance.Initialize());
        b.RegisterType<CustomizationManager>().As<ICustomizationManager>().SingleInstance().OnActivated(e => e.Instance.Initialize());
        b.RegisterType<AuthenticationManager>().As<IAuthenticationManager>().SingleInstance().OnActivated(e => e.Instance.Initialize());
        b.RegisterType<Log4NetLoggingService>().As<ILoggingService>().SingleInstance();
        b.RegisterType<DataModelService>().As<IDataModelService>().SingleInstance();
        b.RegisterType<InstallParameterPreparationService>().As<IInstallParameterPreparationService>().SingleInstance();
        b.RegisterType<OfflineRepositoryPackageFilterService>().As<IOfflineRepositoryPackageFilterService>().SingleInstance();
        b.RegisterType<FileLoaderFactory>().As<IFileLoaderFactory>();
        b.RegisterType<FileProviderFactory>().As<IFileProviderFactory>();
        Container = b.Build();
        ServiceLocator.SetContainer(Container);
    }

    public T Get<T>() where T : notnull => Container.Resolve<T>();

    /// <summary>User settings whose active provider is the given one, as a user configured it.</summary>
    public void UseProvider(string name, DataProviderType type, string url)
    {
        Settings.ConfiguredProviders = [new DataProviderMetadata(name, type, url, false)];
        Settings.ActiveProvider = name;
    }

    // The container is left undisposed: the service locator keeps it until the next test sets its own.
    public void Dispose() => Directory.Delete(Root, true);
}
