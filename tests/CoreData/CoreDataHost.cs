using System.Globalization;
using System.IO.Abstractions;
using System.Net;
using Autofac;
using DotNetWindowsRegistry;
using Microsoft.Win32;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Base.Settings;
using Zenlelio.Micro.SuiteInstaller.Core.Customization;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Managers;
using Zenlelio.Micro.SuiteInstaller.Core.Service;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;
using Zenlelio.Micro.Win32.WindowsInstaller;

namespace Zenlelio.Tests.CoreData;

// The service locator is one static container, so these tests run alone, never beside others.
[CollectionDefinition("CoreData", DisableParallelization = true)]
public class CoreDataCollection
{
}

/// <summary>
/// The package database, data model and settings services, registered as StartupHandler registers
/// them (same constructors, same Initialize calls), over a root folder of the test's own. Windows
/// hosts go through the interfaces the code has: a registry and an MSI engine in memory. The user
/// settings are held in memory: SettingsManager reads and writes WindowSettings, which names WPF's
/// WindowState, so it does not start here.
/// </summary>
internal sealed class CoreData : IDisposable
{
    public const string ProgramName = "ZenlelioMicroscopyInstaller";

    public string Root { get; } = Directory.CreateTempSubdirectory("coredata_").FullName;
    public TestUserSettings Settings { get; }
    public MemoryRegistry Registry { get; } = new();
    public MemoryMsiEngine Msi { get; } = new();
    public IContainer Container { get; }

    public CoreData()
    {
        Settings = new TestUserSettings(Root);
        var b = new ContainerBuilder();
        b.RegisterType<FileSystemEx>().As<IFileSystem>().As<IFileSystemEx>();
        b.RegisterInstance(Registry).As<IRegistry>();
        b.RegisterInstance(Msi).As<IMsiEngine>();
        b.RegisterInstance(Settings).As<IUserSettings>();
        // Its Initialize reads the window settings (WPF); the services here use its folders only.
        b.RegisterType<PersistenceManager>().WithParameter("rootDir", Root).WithParameter("programName", ProgramName).As<IPersistenceManager>().SingleInstance();
        b.RegisterType<DataProviderManager>().As<IDataProviderManager>().As<IDataProviderManagerMaintenance>().SingleInstance()
         .OnActivated(e => e.Instance.Initialize());
        b.RegisterType<InstalledProductsManager>().As<IInstalledProductsManager>().SingleInstance().OnActivated(e => e.Instance.Initialize());
        b.RegisterType<LocalizeManager>().As<ILocalizeManager>().SingleInstance().OnActivated(e => e.Instance.Initialize());
        b.RegisterType<CustomizationManager>().As<ICustomizationManager>().SingleInstance().OnActivated(e => e.Instance.Initialize());
        b.RegisterType<InstallParameterManager>().As<IInstallParameterManager>().SingleInstance().OnActivated(e => e.Instance.Initialize());
        b.RegisterType<HistoryService>().As<IHistoryService>().SingleInstance();
        b.RegisterType<PackagePreparationService>().As<IPackagePreparationService>().SingleInstance();
        b.RegisterType<DataModelService>().As<IDataModelService>().SingleInstance();
        b.RegisterType<InstallParameterPreparationService>().As<IInstallParameterPreparationService>().SingleInstance();
        b.RegisterType<OfflineRepositoryPackageFilterService>().As<IOfflineRepositoryPackageFilterService>().SingleInstance();
        b.RegisterType<OfflineDbService>().As<IOfflineDbService>().SingleInstance().PropertiesAutowired();
        b.RegisterType<FileLoaderFactory>().As<IFileLoaderFactory>();
        b.RegisterType<FileProviderFactory>().As<IFileProviderFactory>();
        b.RegisterType<HttpClientFactory>().As<IHttpClientFactory>();
        b.RegisterType<EventBus>().As<IEventBus>().SingleInstance();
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

/// <summary>Package databases made by the tests.</summary>
internal static class Db
{
    /// <summary>A valid package, installed while the marker file exists.</summary>
    public static PackageMetadata Package(string id, string version, string marker, PackageType type = PackageType.Mandatory)
    {
        var package = new PackageMetadata(id, version)
        {
            Name = id, Publisher = "Zenlelio", PublishDate = "2024-05-01", PackageType = type,
            DownloadUrl = $"http://127.0.0.1/{id}/{version}/{id}.msi", InstallData = new ExecutionMetadata("setup.exe", "/q"),
        };
        package.InstallationDecisionPoint.Children.Add(new DecisionPointMetadata("FileDecisionPoint", marker));
        return package;
    }

    public static ProductMetadata Product(string id, string version, params PackageMetadata[] packages)
    {
        var product = new ProductMetadata(id, "RMS", id + " name", new Version(version), null, null, null, null);
        var category = new CategoryMetadata("core", "Core");
        packages.ToList().ForEach(category.AddPackage);
        product.AddCategory(category);
        return product;
    }

    public static string Json(params ProductMetadata[] products)
    {
        var db = new PackageDbMetadata();
        db.Products.AddRange(products);
        return new PackageDbSerializer().SerializeDatabase(db);
    }

    public static string Write(string path, string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }
}

/// <summary>The user settings in memory, as SettingsManager holds them once it has read them.</summary>
internal sealed class TestUserSettings(string root) : IUserSettings
{
    public CultureInfo ActiveCulture { get; set; }
    public string ActiveProvider { get; set; } = string.Empty;
    public IEnumerable<DataProviderMetadata> ConfiguredProviders { get; set; } = [];
    public bool OfflineMode { get; set; }
    public string OfflineRootFolder { get; set; } = string.Empty;
    public string CurrentDownloadDirectory { get; set; } = Path.Combine(root, "Downloads");
    public string InstallationsDirectory { get; set; } = Path.Combine(root, "Installations");
    public string DownloadDirectory { get; set; } = Path.Combine(root, "Downloads");
    public bool ApplyProductFilter { get; set; } = true;
    public bool ShowPrerequisitePackages { get; set; }
    public bool ShowOutOfSupportProducts { get; set; }
    public bool ExpertMode { get; set; }
    public string AuthenticationToken { get; set; }
    public string LastLoginDate { get; set; }
    public long? LastBootUpTickCount { get; set; }
    public string AcceptedEulaFileHash { get; set; }
    public WindowSettings WindowSettings { get; set; }
    public NetworkCredential ProxyCredentials { get; set; }
    public void ResetToFactoryDefault() => throw new NotSupportedException();
    public void ResetUserSettingsToFactoryDefault(string userSettingsFileName) => throw new NotSupportedException();
    public void SetCommandLineOptions(string provider, string downloadFolder = null) => throw new NotSupportedException();
    public void ClearCommandLineOptions() { }
}

/// <summary>The registry as keys (hive\path) with their values.</summary>
internal sealed class MemoryRegistry : IRegistry
{
    public Dictionary<string, Dictionary<string, object>> Keys { get; } = new(StringComparer.OrdinalIgnoreCase);

    public IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view) => new Key(this, hKey.ToString());

    private sealed class Key(MemoryRegistry registry, string path) : IRegistryKey
    {
        public IRegistryKey? OpenSubKey(string name) => registry.Keys.ContainsKey(path + "\\" + name) ? new Key(registry, path + "\\" + name) : null;
        public object? GetValue(string? name) => registry.Keys[path].GetValueOrDefault(name ?? string.Empty);
        public IRegistryKey? CreateSubKey(string subkey) => throw new NotSupportedException();
        public IRegistryKey? CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck) => throw new NotSupportedException();
        public string[] GetValueNames() => registry.Keys[path].Keys.ToArray();
        public void SetValue(string? name, object value) => throw new NotSupportedException();
        public void SetValue(string? name, object value, RegistryValueKind valueKind) => throw new NotSupportedException();
        public void Dispose() { }
    }
}

/// <summary>Installed products by upgrade code with their versions.</summary>
internal sealed class MemoryMsiEngine : IMsiEngine
{
    public Dictionary<string, string> Installed { get; } = new();

    public event EventHandler<double> MsiProgress { add { } remove { } }
    public List<string> InstallationLog { get; } = [];
    public bool IsInstalledByUpgradeCode(string upgradeCode) => Installed.ContainsKey(upgradeCode);
    public string GetInstalledVersionByUpgradeCode(string upgradeCode) => Installed[upgradeCode];
    public string GetInstalledProductInfoByUpgradeCode(string upgradeCode, string propertyName) => null;
    public MsiError InstallPackage(string packagePath, string parameters) => throw new NotSupportedException();
    public MsiError UninstallPackage(string packagePath, string parameters) => throw new NotSupportedException();
    public bool IsProductInstalled(string productCode) => throw new NotSupportedException();
    public string GetProductInfo(string productCode, string propertyName) => throw new NotSupportedException();
    public string GetProductCodeByUpgradeCode(string upgradeCode) => throw new NotSupportedException();
    public string GetInstalledVersion(string productCode) => throw new NotSupportedException();
    public string GetInstalledProductInfo(string productCode, string propertyName) => throw new NotSupportedException();
    public IEnumerable<string> EnumRelatedProducts(string upgradeCode) => throw new NotSupportedException();
}
