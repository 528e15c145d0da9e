/*
 * Tests the licence model. A LicenseManager is built over an in-memory registry and a dongle
 * reader that finds no dongle, with no features, plus its server ping and TCP port checks. The
 * remaining tests cover the rules that make a Feature valid, expired, exhausted, active or
 * matching a strategy, and a LicenseDataModel activated or covered by maintenance.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Zenlelio.Micro.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Managers;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Tests.CoreLicensing;

public class LicenseStateTests
{
    /// <summary>
    /// A minimal concrete LicenseCriteria, so that tests can build a LicenseStrategy from a key and
    /// a minimum version.
    /// </summary>
    private sealed class Criterion(string key, Version minimum) : LicenseCriteria(key, minimum);

    // The program's providers as StartupHandler and CLIBootstrapper register them: the HASP reader
    // over the HASP API (stand-in: no dongle), the Thales provider and the activation library.
    private static LicenseManager CreateLicenseManager(IEventBus eventBus) =>
        new(new MemoryRegistry(), eventBus, new HaspApiHelper(new HaspKeyReader(new HaspApi())));

    /// <summary>
    /// By default a feature has version 3.0, 0 of 1 seats used, a start one day ago and no end, so
    /// it is valid and active. Each test changes one argument to see a single rule flip.
    /// </summary>
    private static Feature NewFeature(string name = "MI_ZEN_M_Core", Version? version = null, int consumed = 0, int capacity = 1,
                                      string activationId = "AID", string hostId = "", DateTime? start = null, DateTime? end = null,
                                      bool isSelfConsumed = false, bool isDisabled = false, DateTime? maintenance = null) =>
        new(name, version ?? new Version(3, 0), consumed, capacity, activationId, hostId, string.Empty,
            start ?? DateTime.Now.AddDays(-1), end ?? DateTime.MaxValue, "srv", true, "Local", isSelfConsumed, isDisabled, maintenance);

    [Fact]
    public async Task With_no_licence_from_any_provider_every_licensed_product_is_unactivated()
    {
        var eventBus = new EventBus();
        var changed = 0;
        eventBus.GetEvent<LicensesChangedEvent>().Subscribe(() => changed++, true);
        var manager = CreateLicenseManager(eventBus);

        // As the licence screen's Apply does it.
        manager.LicenseServerString = "127.0.0.1";
        await manager.RefreshLicenseFeaturesAsync();

        // After a refresh with no provider answering, the server string is kept, no feature is
        // loaded, and LicensesChangedEvent fires exactly once.
        Assert.Equal("127.0.0.1", manager.LicenseServerString);
        Assert.Empty(manager.Features);
        Assert.Equal(1, changed);
        LicenseDataModel[] licences = [new(new LicenseMetadata("MI_ZEN_M_Core", new Version(3, 0)))];
        // A product that needs one licence and has no feature is Unactivated. An empty requirement
        // list counts as Free, and null as Unknown.
        Assert.Equal(LicenseState.Unactivated, manager.GetLicenseState(licences, new DateTime(2024, 1, 1)));
        Assert.Equal(LicenseState.Free, manager.GetLicenseState([]));
        Assert.Equal(LicenseState.Unknown, manager.GetLicenseState(null));
        // The activation library's native part is absent, so its service refuses to start.
        Assert.Empty(ActivationLibraryHelper.GetFlexeraLicenses());
    }

    [Fact]
    public async Task Licence_server_test_pings_the_host_connects_to_an_open_port_and_reports_a_closed_one()
    {
        var manager = CreateLicenseManager(new EventBus());
        Assert.Equal((IPStatus.Success, null), await manager.PingServer("127.0.0.1"));
        // Port 0 lets the operating system pick a free port, which is then read back from
        // LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        try
        {
            Assert.Equal((true, null), await manager.ConnectTcpPort("127.0.0.1", port));
        }
        finally
        {
            listener.Stop();
        }

        // Once the listener has stopped, the same port refuses the connection: the state is false
        // and an error text is given.
        var (state, error) = await manager.ConnectTcpPort("127.0.0.1", port);
        Assert.False(state);
        Assert.False(string.IsNullOrEmpty(error));
    }

    [Fact]
    public void Feature_validity_follows_dates_and_seats()
    {
        Assert.True(NewFeature().IsValid);
        // A start date in the future counts as expired, the same as an end date in the past.
        Assert.True(NewFeature(start: DateTime.Now.AddDays(1)).IsExpired);
        Assert.True(NewFeature(end: DateTime.Now.AddDays(-1)).IsExpired);
        // 36 hours left gives 1 day, because the fraction is dropped. A past end gives 0, not a
        // negative number.
        Assert.Equal(1, NewFeature(end: DateTime.Now.AddHours(36)).ExpireDays);
        Assert.Equal(0, NewFeature(end: DateTime.Now.AddDays(-1)).ExpireDays);
        // One of one seat used makes the feature exhausted and invalid, unless this host holds
        // that seat itself.
        Assert.True(NewFeature(consumed: 1).IsExhausted);
        Assert.False(NewFeature(consumed: 1).IsValid);
        Assert.False(NewFeature(consumed: 1, isSelfConsumed: true).IsExhausted);
    }

    [Fact]
    public void Feature_is_active_by_maintenance_date_or_ids_unless_disabled()
    {
        Assert.True(NewFeature().IsActive);
        // The two cases differ in both the host id's case and the maintenance date, so together
        // they don't show which of the two makes the first one active.
        Assert.True(NewFeature(activationId: "", hostId: "Not Available", maintenance: DateTime.Today).IsActive);
        Assert.False(NewFeature(activationId: "", hostId: "not available").IsActive);
        Assert.False(NewFeature(isDisabled: true, maintenance: DateTime.Today).IsActive);
        // A host-bound feature needs the attached dongle, and no dongle is reported here.
        Assert.False(NewFeature(hostId: "DONGLE-1").IsActive);
    }

    [Fact]
    public void Feature_matches_a_criterion_by_exact_name_and_minimum_version_while_valid()
    {
        // The feature can match only through the second criterion, because the first names a
        // different key.
        var strategy = new LicenseStrategy([new Criterion("MI_ZEN_M_Other", new Version(1, 0)), new Criterion("MI_ZEN_M_Core", new Version(3, 0))]);

        Assert.True(NewFeature().IsMatching(strategy));
        // Version 2.9 lies below the criterion's 3.0 minimum. The lower-case name also fails, so
        // names are compared case-sensitively. An expired feature fails even with the right name
        // and version.
        Assert.False(NewFeature(version: new Version(2, 9)).IsMatching(strategy));
        Assert.False(NewFeature(name: "mi_zen_m_core").IsMatching(strategy));
        Assert.False(NewFeature(end: DateTime.Now.AddDays(-1)).IsMatching(strategy));
    }

    [Fact]
    public void Licence_is_activated_by_a_valid_active_feature_in_its_version_range()
    {
        var features = new[] { NewFeature(version: new Version(3, 5)) };

        // Feature version 3.5 passes a range whose upper bound is 3.5, so the bound is inclusive.
        // A null minimum means no lower bound.
        Assert.True(new LicenseDataModel(new LicenseMetadata("MI_ZEN_M_Core", new Version(3, 0), new Version(3, 5))).IsActivated(features));
        Assert.True(new LicenseDataModel(new LicenseMetadata("MI_ZEN_M_Core", null)).IsActivated(features));
        // Version 3.5 fails a minimum of 3.6, fails a maximum of 3.4, fails an upper-case key, and
        // fails when the feature is disabled.
        Assert.False(new LicenseDataModel(new LicenseMetadata("MI_ZEN_M_Core", new Version(3, 6))).IsActivated(features));
        Assert.False(new LicenseDataModel(new LicenseMetadata("MI_ZEN_M_Core", null, new Version(3, 4))).IsActivated(features));
        Assert.False(new LicenseDataModel(new LicenseMetadata("MI_ZEN_M_CORE", null)).IsActivated(features));
        Assert.False(new LicenseDataModel(new LicenseMetadata("MI_ZEN_M_Core", null)).IsActivated([NewFeature(isDisabled: true)]));
    }

    [Fact]
    public void Maintenance_date_must_lie_after_the_publish_date()
    {
        var licence = new LicenseDataModel(new LicenseMetadata("MI_ZEN_M_Core", null));
        var published = new DateTime(2024, 6, 1);
        var features = new[] { NewFeature(maintenance: published) };

        Assert.True(licence.HasMaintenanceDate(features));
        // A maintenance date equal to the publish date does not count as after it. A publish date
        // one day earlier does.
        Assert.False(licence.IsMaintenanceDateAfterPublishDate(features, published));
        Assert.True(licence.IsMaintenanceDateAfterPublishDate(features, published.AddDays(-1)));
        Assert.False(licence.HasMaintenanceDate([NewFeature()]));
    }
}
