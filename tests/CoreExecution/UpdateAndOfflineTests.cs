using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Core.Action;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Service;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Tests.CoreExecution;

[Collection("CoreExecution")]
public class UpdateAndOfflineTests
{
    public UpdateAndOfflineTests() => CoreHost.Use();

    [Fact]
    public void Self_update_is_required_while_the_installed_version_is_below_the_database_entry()
    {
        var persistence = CoreHost.Get<IPersistenceManager>();
        var bus = CoreHost.Get<IEventBus>();
        string versionFile = Path.Combine(Directory.CreateDirectory(persistence.UserSettingsDirectory).FullName, "Version.txt");
        // The version check needs no navigation, installed products or progress view.
        SelfUpdateService NewService() => new(CoreHost.DataModel, null!, CoreHost.Get<IPackagePreparationService>(),
            CoreHost.Get<IFileSystemEx>(), persistence, null!, null!, CoreHost.Settings);
        File.WriteAllText(versionFile, "1.5.0.0");
        CoreHost.DataModel.PackageDb = CoreHost.Db(CoreHost.Meta("Microscopy.Installer", version: "2.0"));
        int requests = 0;
        using var subscription = bus.GetEvent<SelfUpdateRequiredEvent>().Subscribe(() => requests++, true);
        void ModelChanged() => bus.GetEvent<DataModelChangedEvent>().Publish(new DataModelEventArgs(null!, [], [], []));

        var service = NewService();
        Assert.Equal((new Version(1, 5, 0, 0), new Version(2, 0)), (service.InstalledVersion, service.RequiredVersion));
        Assert.True(service.IsSelfUpdateRequired);
        ModelChanged();
        Assert.Equal(1, requests);
        service.PostponeSelfUpdate();
        ModelChanged();
        Assert.Equal(1, requests);

        File.WriteAllText(versionFile, "2.0");
        Assert.False(NewService().IsSelfUpdateRequired);
        CoreHost.DataModel.PackageDb = CoreHost.Db(CoreHost.Meta("pkg.other"));
        Assert.False(NewService().IsSelfUpdateRequired);
    }

    [Fact]
    public void Offline_repository_gets_the_embedded_setup_exe_and_the_package_database()
    {
        string offline = Path.Combine(CoreHost.Root, "OfflineRepository");
        CoreHost.Settings.OfflineRootFolder = offline;
        CoreHost.DataModel.PackageDb = CoreHost.Db(CoreHost.Meta("pkg.offline"));

        Assert.True(new OfflineDbAction().Execute());
        Assert.True(new CopyCustomizationConfigAction().Execute());

        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Setup.exe")), File.ReadAllBytes(Path.Combine(offline, "Setup.exe")));
        var db = new PackageDbSerializer().DeserializeDatabase(File.ReadAllText(Path.Combine(offline, "OfflinePackageDatabase.upd")))!;
        Assert.Equal("pkg.offline", db.Products.Single().Categories.Single().Packages.Single().Id);
    }
}
