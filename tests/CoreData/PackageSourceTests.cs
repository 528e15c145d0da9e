/*
 * Tests how the package source manager finds, adds, checks, removes and reloads sources. Each test
 * builds a fresh CoreData and writes JSON package databases with the Db helpers. A source reaches
 * the manager in one of two ways: through user settings read by PersistenceManager, or through
 * calls on IDataProviderManagerMaintenance. The tests then check the active provider's description
 * and status, and the products that IDataProviderManager exposes. Sharing the "CoreData"
 * collection keeps these tests from running in parallel with the rest of that collection.
 */
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Settings;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Managers;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;

namespace Zenlelio.Tests.CoreData;

[Collection("CoreData")]
public class PackageSourceTests
{
    // The user settings 006's SetupExecutor.WriteUserSettings writes, as it writes them.
    internal const string SetupUserSettings =
        "{\r\n    \"LastUsedProvider\": \"OfflineMedium\",\r\n    \"LastUsedCulture\": null,\r\n    \"OfflineModeFolder\": null,\r\n" +
        "    \"AuthenticationToken\": null,\r\n    \"ShowPrerequisitePackages\": false,\r\n    \"ShowDeprecatedPackages\": false,\r\n" +
        "    \"ConfiguredProviders\": [\r\n    {\r\n        \"Description\": \"OfflineMedium\",\r\n        \"Type\": 1,\r\n" +
        "        \"Url\": \"**filepath**\",\r\n        \"SecondaryUrl\": null,\r\n        \"IsInBuild\": false\r\n    },\r\n    ]\r\n}";

    [Fact]
    public void Offline_medium_database_named_by_the_settings_Setup_writes_is_the_active_source_at_start()
    {
        using var core = new CoreData();
        // The database holds one product with one package whose marker path is /none, so nothing
        // in it counts as installed; the returned path becomes the provider Url below.
        string db = Db.Write(Path.Combine(core.Root, "Medium", "OfflinePackageDatabase.upd"),
                             Db.Json(Db.Product("ZENblue", "3.1", Db.Package("blue.core", "1.0", "/none"))));
        // Setup's text replaces the settings file where the program keeps it.
        var persistence = new PersistenceManager(core.Root, CoreData.ProgramName, new FileSystemEx());
        // Writing default settings first makes the program create its settings file, so the search
        // below can find its path. Single fails if the pattern matches no file or several, so the
        // root must hold exactly this one settings file.
        persistence.WriteUserSettings(new UserSettings());
        // The Url entry in the text is swapped for the database path, with each backslash doubled
        // so a Windows path stays a valid JSON string.
        File.WriteAllText(Directory.GetFiles(core.Root, "*.UserSettings.json", SearchOption.AllDirectories).Single(),
                          SetupUserSettings.Replace("**filepath**", db.Replace(@"\", @"\\")));

        // Read as the programs read it, then held by the user settings.
        var read = persistence.ReadUserSettings();
        (core.Settings.ActiveProvider, core.Settings.ConfiguredProviders) = (read.LastUsedProvider, read.ConfiguredProviders);

        // The manager is resolved only after Settings holds the provider and list read from the
        // file, so the settings it starts from already name OfflineMedium.
        var manager = core.Get<IDataProviderManagerMaintenance>();

        // IsLocal and an OK status show the path written into Url was taken as a local database
        // and loaded.
        Assert.Equal(("OfflineMedium", true, DataProviderStatus.OK), (manager.ActiveProvider.Description, manager.ActiveProvider.IsLocal, manager.ActiveProvider.Status));
        // The single ZENblue product proves the products came from the rewritten Url and not from
        // another source.
        Assert.Equal("ZENblue", Assert.Single(core.Get<IDataProviderManager>().ProviderProducts).Id);
    }

    // Over HTTP the loader goes through ProxyEnabledHttpClient, whose proxy prompt names WPF types
    // (IDialogService.ShowDialog's Window and Size?): that path runs on Windows only, so these
    // sources are local files.
    [Fact]
    public async Task Source_added_in_the_settings_is_set_active_and_reloaded_on_request()
    {
        using var core = new CoreData();
        // Local starts as the active source with a one-product database, so the switch below can
        // be told by the product id.
        core.UseProvider("Local", DataProviderType.LocalFile, Db.Write(Path.Combine(core.Root, "local.json"), Db.Json(Db.Product("ZENblue", "1.0"))));
        string added = Db.Write(Path.Combine(core.Root, "share", "db.json"), Db.Json(Db.Product("ZENred", "2.0")));
        var manager = core.Get<IDataProviderManagerMaintenance>();
        var statuses = new List<DataProviderStatus>();
        // Records each provider status change; after the switch and the reload the test expects
        // exactly two entries, both OK.
        core.Get<IDataProviderManager>().OnProviderStatusChanged += (_, e) => statuses.Add(e.DataProvider.Status);
        var share = new DataProviderMetadata("Share", DataProviderType.LocalFile, added, false);

        // Add stores the source in the configured list that the settings keep. Set then makes it
        // active, loads it and returns true.
        manager.Add(share);
        Assert.True(await manager.Set(share));

        // Only ZENred remains, so products of the previous source are not kept after the switch.
        Assert.Equal("ZENred", Assert.Single(core.Get<IDataProviderManager>().ProviderProducts).Id);
        Assert.Equal("Share", core.Settings.ActiveProvider);
        Assert.Contains("Share", core.Settings.ConfiguredProviders.Select(p => p.Name));
        // The source was created with false as its fourth argument, and no configured provider may
        // be marked IsInBuild.
        Assert.DoesNotContain(core.Settings.ConfiguredProviders, p => p.IsInBuild);

        // Rewrites the same file with a second product; ReloadPackages reads the active source's
        // Url again without any Set.
        File.WriteAllText(added, Db.Json(Db.Product("ZENred", "2.0"), Db.Product("ZENgreen", "1.0")));
        await manager.ReloadPackages();

        Assert.Equal(2, core.Get<IDataProviderManager>().ProviderProducts.Count);
        Assert.Equal([DataProviderStatus.OK, DataProviderStatus.OK], statuses);
        // Setting the source that is already active returns false, which is how Set reports that
        // nothing changed.
        Assert.False(await manager.Set(share));
    }

    /// <summary>
    /// The rows cover a missing file (null), text that is not JSON, a database with an unexpected
    /// SchemaVersion, and a JSON array. The array ends in SchemaMismatch, not a parse error.
    /// </summary>
    [Theory]
    [InlineData(null, DataProviderStatus.PackageDataBaseFileNotFound)]
    [InlineData("{ not a database", DataProviderStatus.PackageDataBaseCouldNotBeParsed)]
    [InlineData("{\"SchemaVersion\": 22, \"Products\": []}", DataProviderStatus.SchemaMismatch)]
    [InlineData("[]", DataProviderStatus.SchemaMismatch)]
    public async Task Missing_or_broken_database_gives_its_status_and_no_products(string? content, DataProviderStatus expected)
    {
        using var core = new CoreData();
        core.UseProvider("Local", DataProviderType.LocalFile, Db.Write(Path.Combine(core.Root, "local.json"), Db.Json(Db.Product("ZENblue", "1.0"))));
        var manager = core.Get<IDataProviderManagerMaintenance>();
        string path = Path.Combine(core.Root, "broken.json");
        // The file is written only for non-null content, so the null row leaves broken.json
        // absent.
        if (content != null)
        {
            File.WriteAllText(path, content);
        }

        var broken = new DataProviderMetadata("Broken", DataProviderType.LocalFile, path, false);
        // Add throws for metadata such as an empty description; going through
        // AddProviderToAvailableList lets a source with a missing or bad file still be set.
        manager.AddProviderToAvailableList(broken);
        // Set's return value is ignored; the failure shows only in the status and error flag
        // checked below.
        await manager.Set(broken);

        Assert.Equal(expected, manager.ActiveProvider.Status);
        Assert.True(core.Get<IDataProviderManager>().ProviderHasError);
        // No products remain, so a failed switch does not fall back to the products of Local.
        Assert.Empty(core.Get<IDataProviderManager>().ProviderProducts);
    }

    [Fact]
    public async Task Secondary_address_is_read_when_the_primary_fails()
    {
        using var core = new CoreData();
        core.UseProvider("Local", DataProviderType.LocalFile, Db.Write(Path.Combine(core.Root, "local.json"), Db.Json(Db.Product("ZENblue", "1.0"))));
        string failover = Db.Write(Path.Combine(core.Root, "failover.json"), Db.Json(Db.Product("ZENred", "2.0")));
        var manager = core.Get<IDataProviderManagerMaintenance>();
        // primary.json is never written, so the primary address fails; the fifth argument is the
        // secondary address, which holds ZENred.
        var twoAddresses = new DataProviderMetadata("Two", DataProviderType.LocalFile, Path.Combine(core.Root, "primary.json"), false, failover);

        manager.AddProviderToAvailableList(twoAddresses);
        await manager.Set(twoAddresses);

        // The status is OK even though the primary failed, because the secondary was read in its
        // place.
        Assert.Equal(DataProviderStatus.OK, manager.ActiveProvider.Status);
        Assert.Equal("ZENred", Assert.Single(core.Get<IDataProviderManager>().ProviderProducts).Id);
    }

    [Fact]
    public void Only_valid_new_sources_are_added_and_removed_ones_leave_the_settings()
    {
        using var core = new CoreData();
        string local = Db.Write(Path.Combine(core.Root, "local.json"), Db.Json(Db.Product("ZENblue", "1.0")));
        core.UseProvider("Local", DataProviderType.LocalFile, local);
        var manager = core.Get<IDataProviderManagerMaintenance>();

        // A second source named Local is refused when no name is being edited (null)...
        Assert.Equal([StringResources.ProviderAlreadyExists], manager.ValidateDataProviderMetadata(new DataProviderMetadata("Local", DataProviderType.LocalFile, local, false), null));
        // ...but passes when "Local" is given as the name under edit, so editing a source does not
        // clash with itself.
        Assert.Empty(manager.ValidateDataProviderMetadata(new DataProviderMetadata("Local", DataProviderType.LocalFile, local, false), "Local"));
        // Messages build up in order: the empty description first, then the missing file.
        Assert.Equal([StringResources.DescriptionNotSet, StringResources.LocalFileDoesNotExist],
                     manager.ValidateDataProviderMetadata(new DataProviderMetadata("", DataProviderType.LocalFile, local + ".missing", false), null));
        // A Url that is not an absolute address fails for a remote source, and true as the fourth
        // argument adds ProviderCanNotBeInBuild.
        Assert.Equal([StringResources.RemoteFileUriInvalid, StringResources.ProviderCanNotBeInBuild],
                     manager.ValidateDataProviderMetadata(new DataProviderMetadata("Web", DataProviderType.RemoteFile, "not a url", true), null));
        // An Unknown type yields only UnknownProviderType, with no message for the empty
        // description or Url.
        Assert.Equal([StringResources.UnknownProviderType], manager.ValidateDataProviderMetadata(new DataProviderMetadata("X", DataProviderType.Unknown, "", false), null));
        // Add throws on metadata that validation rejects rather than adding it.
        Assert.Throws<InvalidOperationException>(() => manager.Add(new DataProviderMetadata("", DataProviderType.LocalFile, local, false)));

        var second = new DataProviderMetadata("Second", DataProviderType.RemoteFile, "http://127.0.0.1:1/db", false);
        manager.Add(second);
        // Removing a source that was added but never set leaves Local active, as the last assert
        // checks.
        manager.Remove(second);

        Assert.DoesNotContain("Second", core.Settings.ConfiguredProviders.Select(p => p.Name));
        // The full list also shows an entry this test never added, ahead of Local, and Second is
        // gone from it.
        Assert.Equal(["ZENLELIO Download Server", "Local"], manager.AllProviders.Select(p => p.Name));
        Assert.Equal("Local", manager.ActiveProvider.Description);
    }
}
