/*
 * Checks SelfUpdateService's version check. The installed version comes from Version.txt in the
 * user settings directory, and the required version comes from the database entry
 * Microscopy.Installer. A data-model change raises SelfUpdateRequiredEvent until the update is
 * postponed.
 */
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Service;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Tests.CoreExecution;

[Collection("CoreExecution")]
public class SelfUpdateTests
{
    public SelfUpdateTests() => CoreHost.Use();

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
        // Counts each SelfUpdateRequiredEvent raised. The subscription is disposed when the test
        // ends.
        using var subscription = bus.GetEvent<SelfUpdateRequiredEvent>().Subscribe(() => requests++, true);
        // Publishes a data-model change with empty lists, which is enough to make the service
        // re-check.
        void ModelChanged() => bus.GetEvent<DataModelChangedEvent>().Publish(new DataModelEventArgs(null!, [], [], []));

        var service = NewService();
        Assert.Equal((new Version(1, 5, 0, 0), new Version(2, 0)), (service.InstalledVersion, service.RequiredVersion));
        Assert.True(service.IsSelfUpdateRequired);
        ModelChanged();
        Assert.Equal(1, requests);
        // After postponing, a further model change must not raise a second request, so the count
        // stays at 1.
        service.PostponeSelfUpdate();
        ModelChanged();
        Assert.Equal(1, requests);

        // Without the installer entry in the database, a freshly built service finds no required
        // version and asks for no update.
        CoreHost.DataModel.PackageDb = CoreHost.Db(CoreHost.Meta("pkg.other"));
        Assert.False(NewService().IsSelfUpdateRequired);
    }
}
