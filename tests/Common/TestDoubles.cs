/*
 * Shared test doubles and builders for the Core tests. CoreServices.Builder starts an Autofac
 * container with the in-memory registry, MSI engine and user settings as instances and the Core
 * managers and services as types, and each test adds its own registrations before building. Db
 * builds package metadata, products and serialized package databases and writes them to disk, so a
 * local-file provider can be pointed at them. TestUserSettings keeps its folders under the test's
 * root. MemoryRegistry answers registry lookups from nested dictionaries, and MemoryMsiEngine
 * records each install or removal and returns the result the test sets.
 */
using System.Globalization;
using System.Net;
using Autofac;
using DotNetWindowsRegistry;
using Microsoft.Win32;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Base.Settings;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Managers;
using Zenlelio.Micro.SuiteInstaller.Core.Service;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;
using Zenlelio.Micro.SuiteInstaller.Core.Win32;
using Zenlelio.Micro.Win32.WindowsInstaller;

namespace Zenlelio.Tests;

/// <summary>
/// The services the Core test containers share, registered as StartupHandler and CLIBootstrapper
/// register them (same constructors, same Initialize calls), over the test's root folder and the
/// doubles for the Windows hosts.
/// </summary>
internal static class CoreServices
{
    /// <summary>
    /// Returns the builder unbuilt so the caller can add registrations before Build. The three host
    /// doubles are registered as the very instances passed in, so changes a test makes to them
    /// later (settings, registry keys, Installed) are seen by every service that resolved them.
    /// </summary>
    public static ContainerBuilder Builder(string root, string programName, IUserSettings settings, IRegistry registry, IMsiEngine msi)
    {
        var b = new ContainerBuilder();
        b.RegisterInstance(registry).As<IRegistry>();
        b.RegisterInstance(msi).As<IMsiEngine>();
        b.RegisterInstance(settings).As<IUserSettings>();
        // Its Initialize reads the window settings (WPF); the services here use its folders only.
        b.RegisterType<PersistenceManager>().WithParameter("rootDir", root).WithParameter("programName", programName).As<IPersistenceManager>().SingleInstance();
        // OnActivated runs Initialize right after the single instance is created, so the manager
        // is ready before any consumer receives it; SingleInstance keeps that to one call per
        // container.
        b.RegisterType<InstalledProductsManager>().As<IInstalledProductsManager>().SingleInstance().OnActivated(e => e.Instance.Initialize());
        b.RegisterType<InstallParameterManager>().As<IInstallParameterManager>().SingleInstance().OnActivated(e => e.Instance.Initialize());
        b.RegisterType<HistoryService>().As<IHistoryService>().SingleInstance();
        b.RegisterType<PackagePreparationService>().As<IPackagePreparationService>().SingleInstance();
        b.RegisterType<ProgressItemStateService>().As<IProgressItemStateService>().SingleInstance();
        // PropertiesAutowired has the container also fill this service's settable properties with
        // registered services, beyond its constructor parameters.
        b.RegisterType<OfflineDbService>().As<IOfflineDbService>().SingleInstance().PropertiesAutowired();
        // No lifetime is given, so Autofac's default applies and each resolve gets a new factory.
        b.RegisterType<HttpClientFactory>().As<IHttpClientFactory>();
        b.RegisterType<WindowsRestartHelper>().As<IWindowsRestartHelper>().SingleInstance();
        b.RegisterType<RebootService>().As<IRebootService>().SingleInstance();
        // One bus per container, so publishers and subscribers resolved from the same container
        // share it.
        b.RegisterType<EventBus>().As<IEventBus>().SingleInstance();
        return b;
    }
}

/// <summary>Package databases made by the tests.</summary>
internal static class Db
{
    /// <summary>A valid package, installed while the marker file exists.</summary>
    public static PackageMetadata Package(string id, string version, string marker, PackageType type = PackageType.Mandatory)
    {
        // The download address is built on the loopback host from id and version, so each package
        // version gets a distinct address. The marker path becomes the key of a file decision
        // point under the installation decision point.
        var package = new PackageMetadata(id, version)
        {
            Name = id, Publisher = "Zenlelio", PublishDate = "2024-05-01", PackageType = type,
            DownloadUrl = $"http://127.0.0.1/{id}/{version}/{id}.msi", InstallData = new ExecutionMetadata("setup.exe", "/q"),
        };
        package.InstallationDecisionPoint.Children.Add(new DecisionPointMetadata("FileDecisionPoint", marker));
        return package;
    }

    /// <summary>A product with one category that holds the packages.</summary>
    public static ProductMetadata Product(string id, string version, params PackageMetadata[] packages)
    {
        var product = new ProductMetadata(id, "RMS", id + " name", new Version(version), null, null, null, null);
        var category = new CategoryMetadata("core", "Core");
        // Every package goes into the one category, in the order given.
        packages.ToList().ForEach(category.AddPackage);
        product.AddCategory(category);
        return product;
    }

    /// <summary>
    /// Products are added in the order given and serialized with PackageDbSerializer; the resulting
    /// text is what a local-file provider is pointed at.
    /// </summary>
    public static string Json(params ProductMetadata[] products)
    {
        var db = new PackageDbMetadata();
        db.Products.AddRange(products);
        return new PackageDbSerializer().SerializeDatabase(db);
    }

    /// <summary>
    /// Creates missing parent folders first, overwrites any existing file, and returns the path so
    /// the call can be passed straight in as a provider address or marker.
    /// </summary>
    public static string Write(string path, string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }
}

/// <summary>
/// The user settings in memory, as SettingsManager holds them once it has read them (SettingsManager
/// reads WPF window settings), with the folders of PersistenceManager under the test root.
/// WindowSettings keeps no initializer: its type names WPF's WindowState.
/// </summary>
internal sealed class TestUserSettings(string root) : IUserSettings
{
    public CultureInfo ActiveCulture { get; set; }
    /// <summary>
    /// Empty until UseProvider sets it together with ConfiguredProviders.
    /// </summary>
    public string ActiveProvider { get; set; } = "";
    public IEnumerable<DataProviderMetadata> ConfiguredProviders { get; set; } = [];
    public bool OfflineMode { get; set; }
    /// <summary>
    /// Every folder lies under the root the test deletes on dispose; CurrentDownloadDirectory and
    /// DownloadDirectory start on the same folder but can be set apart, as the offline test does.
    /// </summary>
    public string OfflineRootFolder { get; set; } = Path.Combine(root, "Offline");
    public string CurrentDownloadDirectory { get; set; } = Path.Combine(root, "Downloads");
    public string InstallationsDirectory { get; set; } = Path.Combine(root, "Installations");
    public string DownloadDirectory { get; set; } = Path.Combine(root, "Downloads");
    /// <summary>
    /// ApplyProductFilter is the only flag that starts true; the other booleans start false.
    /// </summary>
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
    /// <summary>
    /// The reset and command-line members do nothing, so values stay exactly as the test set them.
    /// </summary>
    public void ResetToFactoryDefault() { }
    public void ResetUserSettingsToFactoryDefault(string userSettingsFileName) { }
    public void SetCommandLineOptions(string provider, string? downloadFolder = null) { }
    public void ClearCommandLineOptions() { }
}

/// <summary>The Windows registry, in memory (views are not told apart).</summary>
internal sealed class MemoryRegistry : IRegistry
{
    /// <summary>
    /// One root key per hive, created on first open; the lock covers only this map, not the key
    /// dictionaries beneath it.
    /// </summary>
    private readonly Dictionary<RegistryHive, MemoryKey> hives = new();

    /// <summary>
    /// The view is ignored, so every view of a hive returns the same key, and repeated opens return
    /// the same instance; this is how a value set through one handle is seen by the next open.
    /// </summary>
    public IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
    {
        lock (hives)
        {
            return hives.TryGetValue(hKey, out MemoryKey? key) ? key : hives[hKey] = new MemoryKey();
        }
    }

    public sealed class MemoryKey : IRegistryKey
    {
        /// <summary>
        /// Both maps ignore case, as registry names do, so Software\Zen and software\zen reach the
        /// same key.
        /// </summary>
        private readonly Dictionary<string, MemoryKey> subKeys = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> values = new(StringComparer.OrdinalIgnoreCase);

        public IRegistryKey? OpenSubKey(string name) => Walk(name, false);
        public IRegistryKey? CreateSubKey(string subkey) => Walk(subkey, true);
        public IRegistryKey? CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck) => Walk(subkey, true);
        /// <summary>
        /// A null name maps to the empty name, the key's default value; an absent value gives null.
        /// </summary>
        public object? GetValue(string? name) => values.GetValueOrDefault(name ?? "");
        public string[] GetValueNames() => values.Keys.ToArray();
        public void SetValue(string? name, object value) => values[name ?? ""] = value;
        /// <summary>
        /// The value kind is dropped; the object is stored as passed.
        /// </summary>
        public void SetValue(string? name, object value, RegistryValueKind valueKind) => SetValue(name, value);
        /// <summary>
        /// Dispose does nothing, so a key keeps its contents and stays usable after a using block.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Splits the path on backslashes and steps down one level per part. With create false it
        /// returns null at the first absent part; with create true it adds each absent level.
        /// Example: CreateSubKey(@"Software\Zen") on an empty hive adds Software, then Zen, and
        /// returns Zen; OpenSubKey(@"Software\Other") afterwards returns null at Other. An empty
        /// part, as from a doubled or trailing backslash, becomes a key named "".
        /// </summary>
        private MemoryKey? Walk(string path, bool create)
        {
            MemoryKey key = this;
            foreach (string part in path.Split('\\'))
            {
                if (!key.subKeys.TryGetValue(part, out MemoryKey? next))
                {
                    if (!create) return null;
                    key.subKeys[part] = next = new MemoryKey();
                }

                key = next;
            }

            return key;
        }
    }
}

/// <summary>
/// msi.dll stands behind MsiEngine; this engine knows the products a test installed by upgrade code
/// with their versions, and answers an install or removal with the code a test sets.
/// </summary>
internal sealed class MemoryMsiEngine : IMsiEngine
{
    /// <summary>
    /// Maps upgrade code to installed version text; tests fill it directly.
    /// </summary>
    public Dictionary<string, string> Installed { get; } = new();
    /// <summary>
    /// Returned by every install and uninstall call; unset, it is default(MsiError).
    /// </summary>
    public MsiError Result;
    /// <summary>
    /// Each install or uninstall appends "install " or "uninstall " plus path and parameters, in
    /// call order.
    /// </summary>
    public readonly List<string> Calls = new();
    public event EventHandler<double>? MsiProgress;
    public List<string> InstallationLog { get; } = new();
    public MsiError InstallPackage(string packagePath, string parameters) => Record("install " + packagePath + " " + parameters);
    public MsiError UninstallPackage(string packagePath, string parameters) => Record("uninstall " + packagePath + " " + parameters);
    /// <summary>
    /// Builds a code from the upgrade code instead of looking one up, so every upgrade code has a
    /// product code whether installed or not.
    /// </summary>
    public string GetProductCodeByUpgradeCode(string upgradeCode) => "{PRODUCT-OF-" + upgradeCode + "}";
    /// <summary>
    /// Product-code lookups find nothing: this is false and the info and version getters return
    /// null. Only IsInstalledByUpgradeCode and GetInstalledVersionByUpgradeCode consult Installed.
    /// </summary>
    public bool IsProductInstalled(string productCode) => false;
    public string GetProductInfo(string productCode, string propertyName) => null!;
    public bool IsInstalledByUpgradeCode(string upgradeCode) => Installed.ContainsKey(upgradeCode);
    public string GetInstalledVersion(string productCode) => null!;
    /// <summary>
    /// Null when the upgrade code is absent from Installed.
    /// </summary>
    public string GetInstalledVersionByUpgradeCode(string upgradeCode) => Installed.GetValueOrDefault(upgradeCode)!;
    public string GetInstalledProductInfo(string productCode, string propertyName) => null!;
    public string GetInstalledProductInfoByUpgradeCode(string upgradeCode, string propertyName) => null!;
    public IEnumerable<string> EnumRelatedProducts(string upgradeCode) => [];

    /// <summary>
    /// Records the call, then raises one progress event at 0.5 before returning Result, so a
    /// subscriber sees progress for every call.
    /// </summary>
    private MsiError Record(string call)
    {
        Calls.Add(call);
        MsiProgress?.Invoke(this, 0.5);
        return Result;
    }
}
