/*
 * Tests the offline repository and the install parameter flow against a CoreData container. The
 * first test creates an offline database and Setup.exe under a medium folder and makes that
 * database the active provider. It then checks which packages the offline filter passes, going by
 * the download mutex files in the repository, and switches to a remote provider where nothing
 * passes. The second test resolves parameter placeholders in a package's command line, saves the
 * values of the installed package, and reads them back through a second InstallParameterManager,
 * where they come back locked.
 */
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Managers;

namespace Zenlelio.Tests.CoreData;

[Collection("CoreData")]
public class OfflineAndParameterTests
{
    [Fact]
    public async Task Offline_repository_gets_the_database_and_Setup_and_its_downloads_filter_the_packages()
    {
        using var core = new CoreData();
        // Only blue.viewer's marker exists, so it is the installed package; blue.core points at
        // /none.
        string installed = Db.Write(Path.Combine(core.Root, "viewer.installed"), "");
        core.UseProvider("Local", DataProviderType.LocalFile, Db.Write(Path.Combine(core.Root, "db.json"), Db.Json(
            Db.Product("ZENblue", "1.0", Db.Package("blue.core", "1.0", "/none", PackageType.Base), Db.Package("blue.viewer", "1.0", installed, PackageType.Optional)))));
        var model = core.Get<IDataModelService>();
        // As the download verb and offline mode set them: the repository's root and its download folder.
        string medium = Path.Combine(core.Root, "Medium");
        (core.Settings.OfflineMode, core.Settings.OfflineRootFolder, core.Settings.CurrentDownloadDirectory) = (true, medium, Path.Combine(medium, "Downloads"));

        // The returned size is expected to equal the length of the database file written at the
        // medium root.
        long size = core.Get<IOfflineDbService>().CreateOfflineDatabase();

        string database = Path.Combine(medium, "OfflinePackageDatabase.upd");
        Assert.Equal(new FileInfo(database).Length, size);
        Assert.True(new FileInfo(Path.Combine(medium, "Setup.exe")).Length > 0);

        // The medium's database becomes a local-file provider, and Set, awaited, makes it active
        // before the filter is queried.
        var offline = new DataProviderMetadata("OfflineMedium", DataProviderType.LocalFile, database, false);
        var manager = core.Get<IDataProviderManagerMaintenance>();
        manager.AddProviderToAvailableList(offline);
        await manager.Set(offline);
        var filter = core.Get<IOfflineRepositoryPackageFilterService>();
        var version = Assert.Single(Assert.Single(model.ProviderProducts).Versions);
        var packages = version.AllPackages.ToList();
        // blue.core was downloaded into the repository: its download folder holds the mutex file.
        string downloaded = Path.ChangeExtension(packages[0].GetTargetPath(filter.GetLocalProviderDownloadDirectory()), ".downloadMutex");
        Db.Write(downloaded, "");

        // Without the flag only the downloaded blue.core passes; with true, blue.viewer passes as
        // well.
        Assert.Equal(["blue.core"], filter.FilterPackages(packages, false).Select(p => p.Id));
        Assert.Equal(["blue.core", "blue.viewer"], filter.FilterPackages(packages, true).Select(p => p.Id));
        Assert.True(filter.ConsiderProductVersion(version));

        File.Delete(downloaded);
        // With the only mutex file deleted, the version no longer counts.
        Assert.False(filter.ConsiderProductVersion(version));
        // A server as the active source has no repository: nothing passes.
        var web = new DataProviderMetadata("Web", DataProviderType.RemoteFile, "http://127.0.0.1:1/db", false);
        manager.AddProviderToAvailableList(web);
        await manager.Set(web);
        // For a remote provider the filter has an empty download directory, and FilterPackages
        // then passes nothing, even with true.
        Assert.Equal(string.Empty, filter.GetLocalProviderDownloadDirectory());
        Assert.Empty(filter.FilterPackages(packages, true));
    }

    /// <summary>
    /// Caption and description derive from the id. Only MultiOptionType gets the options full and
    /// lite; other kinds get null Values. StringValue is the text a Bool parameter puts into the
    /// command line when true, as Sim shows.
    /// </summary>
    private static InstallParameterMetadata Parameter(string id, InstallParameterType type, object? value, string? stringValue = null, bool hidden = false) =>
        new(id, id + ".Caption", id + ".Description", InstallParameterCategory.InstallationTarget, hidden, value, type, [])
        {
            StringValue = stringValue, Values = type == InstallParameterType.MultiOptionType ? new() { ["full"] = "Full", ["lite"] = "Lite" } : null,
        };

    [Fact]
    public void Install_parameters_resolve_into_the_command_line_and_saved_values_come_back_locked()
    {
        using var core = new CoreData();
        // Installed, as it is when InstallJob saves its parameters.
        var package = Db.Package("blue.core", "1.0", Db.Write(Path.Combine(core.Root, "blue.core.marker"), ""), PackageType.Base);
        package.InstallData = new ExecutionMetadata("setup.exe", "/dir=$(Dir)$ MODE=$(Mode)$ $(Sim)$ $(INSTALL_QUIET)$");
        var product = Db.Product("ZENblue", "1.0", package);
        // Each $(Id)$ placeholder in the command line set above is replaced by the value of the
        // parameter with that id.
        product.InstallParameters =
        [
            Parameter("Dir", InstallParameterType.StringType, "/opt/zen"), Parameter("Mode", InstallParameterType.MultiOptionType, "full"),
            Parameter("Sim", InstallParameterType.BoolType, false, "SIM=1"), Parameter("INSTALL_QUIET", InstallParameterType.BoolType, true, "/quiet", hidden: true),
            Parameter("Broken", InstallParameterType.BoolType, null), Parameter("Unknown", (InstallParameterType)7, "x"),
        ];
        core.UseProvider("Local", DataProviderType.LocalFile, Db.Write(Path.Combine(core.Root, "db.json"), Db.Json(product)));
        var version = core.Get<IDataModelService>().ProviderProducts.Single().Versions.Single();
        var selected = version.AllPackages.ToList();
        var preparation = core.Get<IInstallParameterPreparationService>();
        var manager = core.Get<IInstallParameterManager>();

        // A parameter that cannot be built (no value, unknown kind) is left out.
        Assert.Equal(["Dir", "Mode", "Sim", "INSTALL_QUIET"], version.InstallParameters.Select(p => p.InstallParameterDataModel.Id));
        Assert.True(preparation.HasConfigurableInstallationParameters(selected, version));
        var configurable = preparation.GetUserConfigurableParameters(selected, version);
        // INSTALL_QUIET is hidden and not offered for configuration, yet it still fills its
        // placeholder.
        Assert.Equal(["Dir", "Mode", "Sim"], configurable.Select(p => p.InstallParameterDataModel.Id));
        // configurable[0] is Dir and configurable[2] is Sim, by the order just asserted.
        configurable[0].Value = "/opt/My Apps";
        configurable[2].Value = true;

        manager.ApplyInstallParameterValues(selected, version);
        // The value with a space is quoted, Mode gives its key full, Sim true gives its
        // StringValue SIM=1, and the hidden flag gives /quiet.
        Assert.Equal("/dir=\"/opt/My Apps\" MODE=full SIM=1 /quiet", selected[0].InstallData.CommandLineParameters);

        configurable[2].Value = false;
        // Applying again works from the template, not from the last result: Sim false leaves its
        // slot empty, hence two spaces before /quiet.
        manager.ApplyInstallParameterValues(selected, version);
        Assert.Equal("/dir=\"/opt/My Apps\" MODE=full  /quiet", selected[0].InstallData.CommandLineParameters);

        // After the install the values are saved; the next start reads them back for this version.
        manager.SaveInstallParametersOfInstalledPackage(selected[0]);
        // A second manager over the same persistence stands for the next start; its Initialize
        // reads what was saved.
        var next = new InstallParameterManager(core.Get<IFileSystemEx>(), core.Get<IPersistenceManager>(), core.Get<IDataModelService>());
        next.Initialize();
        // Dir is reset to its default first, so the value read back must come from the saved file.
        configurable[0].Value = configurable[0].DefaultValue;
        next.GetSavedValueOfInstallParameter(configurable[0], version);
        next.GetSavedValueOfInstallParameter(version.InstallParameters[3], version);

        // Dir comes back with its saved value and disabled; the hidden INSTALL_QUIET comes back
        // true and stays enabled.
        Assert.Equal(("/opt/My Apps", false), (configurable[0].Value, configurable[0].IsEnabled));
        Assert.Equal((true, true), (version.InstallParameters[3].Value, version.InstallParameters[3].IsEnabled));
        // Only the three configurable parameters were saved, not the hidden one.
        Assert.Equal(["Dir", "Mode", "Sim"], next.InstalledProductsWithParameters.Products.Single().Versions.Single().InstallParameters.Select(p => p.Id));
    }
}
