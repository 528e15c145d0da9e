/*
 * Tests the files beneath the settings layer. These are user settings through PersistenceManager,
 * the customization JSON found beside the test assembly, and the install history kept as JSON and
 * CSV. Each test works in a fresh CoreData root. Customization tests write their config into
 * AppContext.BaseDirectory and delete it in a finally block, so later tests never read it.
 */
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Base.Settings;
using Zenlelio.Micro.SuiteInstaller.Core.Customization;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Managers;

namespace Zenlelio.Tests.CoreData;

// SettingsManager itself reads and writes WindowSettings (a WPF WindowState) with every call, so
// it starts on Windows only; the files under it are read and written here.
[Collection("CoreData")]
public class SettingsTests
{
    [Fact]
    public void User_settings_are_written_read_back_and_reset_by_file_name_as_the_CLI_resets_the_program()
    {
        using var core = new CoreData();
        // Two managers share one root under different program names, so each reads and writes its
        // own settings file.
        var cli = new PersistenceManager(core.Root, "MISADEX", new FileSystemEx());
        var program = new PersistenceManager(core.Root, CoreData.ProgramName, new FileSystemEx());
        program.WriteUserSettings(new UserSettings
        {
            LastUsedProvider = "Share", AuthenticationToken = "token", ApplyProductFilter = false,
            ConfiguredProviders = [new DataProviderMetadata("Share", DataProviderType.LocalFile, "/share/db.json", false)],
        });

        var read = program.ReadUserSettings();

        Assert.Equal(("Share", "token", false), (read.LastUsedProvider, read.AuthenticationToken, read.ApplyProductFilter));
        // ToString gives the name, type and Url of the provider; the secondary address is empty
        // here.
        Assert.Equal("Share (Type: LocalFile, Url: '/share/db.json, ')", Assert.Single(read.ConfiguredProviders).ToString());
        // The cli manager has no file of its own yet, so reading gives defaults with an empty
        // LastUsedProvider.
        Assert.Equal(string.Empty, cli.ReadUserSettings().LastUsedProvider);

        // Writing under the program's file name overwrites the program's settings with defaults,
        // which is how a reset reaches the other program.
        cli.WriteUserSettings(new UserSettings(), cli.GetUserSettingsFileName(CoreData.ProgramName));

        var reset = program.ReadUserSettings();
        // After the reset the defaults are an empty provider, a null token, and ApplyProductFilter
        // true.
        Assert.Equal((string.Empty, null, true), (reset.LastUsedProvider, reset.AuthenticationToken, reset.ApplyProductFilter));
        Assert.Empty(reset.ConfiguredProviders);
    }

    [Fact]
    public void Broken_settings_file_gives_defaults_and_offline_folder_must_lie_outside_the_installer_folder()
    {
        using var core = new CoreData();
        var program = new PersistenceManager(core.Root, CoreData.ProgramName, new FileSystemEx());
        program.WriteUserSettings(new UserSettings { LastUsedProvider = "Share" });
        // Replaces the only settings file under the root with text that is not JSON.
        File.WriteAllText(Directory.GetFiles(core.Root, "*.UserSettings.json", SearchOption.AllDirectories).Single(), "{ broken");

        // The broken file is read as defaults instead of throwing.
        Assert.Equal(string.Empty, program.ReadUserSettings().LastUsedProvider);
        // A folder below the root given to PersistenceManager is refused, as is a relative path.
        Assert.False(program.ValidateOfflineFolder(Path.Combine(core.Root, "Downloads")));
        Assert.False(program.ValidateOfflineFolder("relative"));
        // A sibling whose path only starts with the same text as the root is accepted, so the
        // check does not go by a shared string prefix.
        Assert.True(program.ValidateOfflineFolder(core.Root + "_medium"));
    }

    [Fact]
    public void Customization_file_beside_the_program_adds_its_sources_first_and_filters_products()
    {
        using var core = new CoreData();
        string db = Db.Write(Path.Combine(core.Root, "custom.json"), Db.Json(Db.Product("ZENblue", "1.0"), Db.Product("ZENred", "1.0")));
        // The customization file is looked up beside the running assembly, so the test writes it
        // there.
        string config = Path.Combine(AppContext.BaseDirectory, CustomizationManager.MisadexConfigJsonName);
        // The $$ raw string keeps single braces as literal JSON, and only {{...}} is interpolated;
        // backslashes in the database path are doubled for JSON.
        File.WriteAllText(config, $$"""
            { "SchemaVersion": 1,
              "DataProviders": [{ "Name": "Custom", "Type": "localFile", "Url": "{{db.Replace(@"\", @"\\")}}" }],
              "ProductFilters": [{ "Id": "ZENblue", "VersionFilter": { "ShowLatest": true } },
                                 { "Id": "ZENred", "VersionFilter": { "Versions": ["1.0", "2.1"] } }] }
            """);
        try
        {
            // The active provider is set before the manager is resolved, so it starts with the
            // Custom source.
            core.Settings.ActiveProvider = "Custom";

            var manager = core.Get<IDataProviderManagerMaintenance>();
            var filters = core.Get<ICustomizationManager>().GetProductFilters().ToList();

            // The customization source comes first, ahead of the other listed entry.
            Assert.Equal(["Custom", "ZENLELIO Download Server"], manager.AllProviders.Select(p => p.Name));
            Assert.Equal(("Custom", 2), (manager.ActiveProvider.Description, core.Get<IDataProviderManager>().ProviderProducts.Count));
            Assert.Equal(["ZENblue", "ZENred"], filters.Select(f => f.Id));
            Assert.True(filters[0].VersionFilter.ShowLatest);
            // The version strings of the filter come back as Version values, in file order.
            Assert.Equal([new Version(1, 0), new Version(2, 1)], filters[1].VersionFilter.Versions);

            core.Settings.ApplyProductFilter = false;
            // With ApplyProductFilter false, GetProductFilters returns nothing; the setting is
            // read on each call.
            Assert.Empty(core.Get<ICustomizationManager>().GetProductFilters());
        }
        finally
        {
            File.Delete(config);
        }
    }

    [Fact]
    public void Broken_customization_file_changes_nothing()
    {
        using var core = new CoreData();
        string config = Path.Combine(AppContext.BaseDirectory, CustomizationManager.MisadexConfigJsonName);
        File.WriteAllText(config, "{ \"DataProviders\": [ broken");
        try
        {
            var customization = core.Get<ICustomizationManager>();

            // A file that cannot be parsed yields no sources and no filters instead of an
            // exception.
            Assert.Empty(customization.GetDataProviders());
            Assert.Empty(customization.GetProductFilters());
        }
        finally
        {
            File.Delete(config);
        }
    }

    [Fact]
    public void History_keeps_every_install_and_uninstall_as_json_and_csv()
    {
        using var core = new CoreData();
        // The package is built straight from database metadata, with no provider involved.
        var package = new PackageDbDataModel(new PackageDbMetadata(Db.Product("ZENblue", "1.0", Db.Package("blue.core", "1.0", "/none")))).AllPackages.Single();
        var history = core.Get<IHistoryService>();

        Assert.True(history.WriteInstallInfo(package));
        Assert.True(history.WriteUninstallInfo(package));

        string json = Directory.GetFiles(core.Root, "*.History.json", SearchOption.AllDirectories).Single();
        // Each JSON entry is read as a dictionary, so Action and PackageId are compared as stored
        // strings.
        var entries = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(File.ReadAllText(json))!;
        Assert.Equal(["Install", "Uninstall"], entries.Select(e => e["Action"]));
        Assert.Equal("blue.core", entries[0]["PackageId"]);
        string[] csv = File.ReadAllLines(Directory.GetFiles(core.Root, "*.History.csv", SearchOption.AllDirectories).Single());
        // Three lines for two entries leaves one line above the entries.
        Assert.Equal(3, csv.Length);
        // CSV fields are separated by "; ", and the third line holds the uninstall of blue.core
        // 1.0.
        Assert.Contains("; Uninstall; blue.core; 1.0; ", csv[2]);

        File.WriteAllText(json, "{ broken");
        // With the JSON broken, the write reports false and adds no CSV line, so the count stays
        // at three.
        Assert.False(history.WriteInstallInfo(package));
        Assert.Equal(3, File.ReadAllLines(Directory.GetFiles(core.Root, "*.History.csv", SearchOption.AllDirectories).Single()).Length);
    }
}
