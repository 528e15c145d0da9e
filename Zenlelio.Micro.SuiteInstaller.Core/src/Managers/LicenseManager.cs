/*
 * Gathers license features from three sources into one list: a license server queried through
 * ThalesLicenseProvider, ActivationLibraryHelper, and the injected IHaspApiHelper.
 * RefreshLicenseFeaturesAsync, also started by every DongleChangedEvent, reads the server host
 * from the 64-bit HKLM registry view and runs the shared fetch. On success it replaces Features
 * and publishes LicensesChangedEvent, while Errors keeps the messages from the latest fetch.
 * GetLicenseState and ReportLicensesAsync work from Features. PingServer and ConnectTcpPort are
 * separate reachability checks with a one-second timeout that report a status and a message
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Managers;

public class LicenseManager : ILicenseManager, IManager
{
    private readonly DotNetWindowsRegistry.IRegistry registry;
    private readonly IEventBus eventBus;

    /// <summary>
    /// Static, so one logger serves every instance.
    /// </summary>
    private static readonly ILog logger = LoggerFactory.GetLogger();

    /// <summary>
    /// Last successful fetch result; only the continuation in RefreshLicenseFeaturesAsync clears
    /// and refills it.
    /// </summary>
    private readonly List< Feature > features = [];
    private readonly IHaspApiHelper haspApiHelper;
    /// <summary>
    /// The refresh currently in flight or last finished; concurrent refresh requests share it
    /// instead of starting a second fetch.
    /// </summary>
    private Task refreshLicenseFeaturesTask;
    /// <summary>
    /// Static, so the lock in RefreshLicenseFeaturesAsync serializes refreshes across all
    /// LicenseManager instances, not just this one.
    /// </summary>
    private static readonly object syncRoot = new();

    /// <summary>
    /// Cleared at the start of each fetch and then appended to by each source that fails, so it
    /// holds only the messages from the most recent fetch.
    /// </summary>
    [ SuppressMessage( "Design", "CA1024:Use properties where appropriate", Justification = "Not using a property according to ICD spec" ) ]
    public IList<string> Errors { get; } = new List< string >();

    public LicenseManager(DotNetWindowsRegistry.IRegistry registry, IEventBus eventBus, IHaspApiHelper haspApiHelper)
    {
        this.registry = registry;
        this.eventBus = eventBus;
        this.haspApiHelper = haspApiHelper;

        // Subscribing on the publisher thread means a dongle change starts a refresh synchronously
        // on whatever thread publishes the event.
        this.eventBus.GetEvent< DongleChangedEvent >().Subscribe(RefreshLicenseFeatures, ThreadOption.PublisherThread);
    }

    public IReadOnlyList< Feature > Features => this.features;

    /// <summary>
    /// Reads and writes the LicenseServerUrl value under the 64-bit view of HKLM; the getter
    /// returns null when the key is missing or the value is not a string.
    /// </summary>
    public string LicenseServerString
    {
        get
        {
            string licenseServerString = null;
            DotNetWindowsRegistry.IRegistryKey localMachine = this.registry.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            DotNetWindowsRegistry.IRegistryKey key = localMachine.OpenSubKey("SOFTWARE\\ZENLELIO License Manager");
            if(key != null)
            {
                licenseServerString = key.GetValue("LicenseServerUrl") as string;
                key.Dispose();
            }

            localMachine.Dispose();

            return licenseServerString;
        }
        set
        {
            logger.Info("Setting license server string to " + value);
            DotNetWindowsRegistry.IRegistryKey baseKey = this.registry.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            // CreateSubKey opens the key if it exists and creates it otherwise, so the setter
            // works on a machine where the key was never written.
            DotNetWindowsRegistry.IRegistryKey key = baseKey.CreateSubKey("SOFTWARE\\ZENLELIO License Manager", RegistryKeyPermissionCheck.ReadWriteSubTree);
            key.SetValue("LicenseServerUrl", value);
            key.Dispose();
            logger.Info("Successfully set the license server string to " + value + ".");
            baseKey.Dispose();
        }
    }

    public void Initialize()  { }

    /// <summary>
    /// Sends one ICMP echo with a 1000 ms timeout. On a non-success reply the status is mapped to a
    /// localized message. If a PingException wraps a SocketException, its message is used. Any
    /// other exception leaves the status at Unknown and the message null.
    /// </summary>
    public async Task<( IPStatus IpStatus, string Error )> PingServer(string hostName)
    {
        IPStatus returnStatus = IPStatus.Unknown;
        string returnMessage = null;

        int timeout = 1000;
        try
        {
            using(Ping ping = new())
            {
                PingReply reply = await ping.SendPingAsync(hostName, timeout);
                returnStatus = reply.Status;
                if(reply.Status != IPStatus.Success)
                {
                    // Statuses not listed here fall through to the IPStatusDefault text.
                    returnMessage = reply.Status switch
                                    {
                                        IPStatus.DestinationNetworkUnreachable => StringResources.IPStatusDestinationNetworkUnreachable,
                                        IPStatus.DestinationHostUnreachable    => StringResources.IPStatusDestinationHostUnreachable,
                                        IPStatus.DestinationProhibited         => StringResources.IPStatusDestinationProhibited,
                                        IPStatus.DestinationPortUnreachable    => StringResources.IPStatusDestinationPortUnreachable,
                                        IPStatus.NoResources                   => StringResources.IPStatusNoResources,
                                        IPStatus.BadOption                     => StringResources.IPStatusBadOption,
                                        IPStatus.HardwareError                 => StringResources.IPStatusHardwareError,
                                        IPStatus.PacketTooBig                  => StringResources.IPStatusPacketTooBig,
                                        IPStatus.TimedOut                      => StringResources.IPStatusTimedOut,
                                        IPStatus.BadRoute                      => StringResources.IPStatusBadRoute,
                                        IPStatus.TtlExpired                    => StringResources.IPStatusTtlExpired,
                                        IPStatus.TtlReassemblyTimeExceeded     => StringResources.IPStatusTtlReassemblyTimeExceeded,
                                        IPStatus.ParameterProblem              => StringResources.IPStatusParameterProblem,
                                        IPStatus.SourceQuench                  => StringResources.IPStatusSourceQuench,
                                        IPStatus.BadDestination                => StringResources.IPStatusBadDestination,
                                        IPStatus.DestinationUnreachable        => StringResources.IPStatusDestinationUnreachable,
                                        IPStatus.TimeExceeded                  => StringResources.IPStatusTimeExceeded,
                                        IPStatus.BadHeader                     => StringResources.IPStatusBadHeader,
                                        IPStatus.UnrecognizedNextHeader        => StringResources.IPStatusUnrecognizedNextHeader,
                                        IPStatus.IcmpError                     => StringResources.IPStatusIcmpError,
                                        IPStatus.DestinationScopeMismatch      => StringResources.IPStatusDestinationScopeMismatch,
                                        IPStatus.Unknown                       => StringResources.IPStatusUnknown,
                                        _                                      => StringResources.IPStatusDefault
                                    };
                }
            }
        }
        catch(PingException ex)
        {
            // A PingException without a socket inner exception is only logged, leaving the message
            // null.
            if(ex.InnerException is SocketException socketException)
            {
                returnMessage = socketException.Message;
            }

            logger.Exception(ex, nameof(PingServer));
        }
        catch(Exception ex)
        {
            logger.Exception(ex, nameof(PingServer));
        }

        logger.Info($"Ping host={hostName} with timeout={timeout}ms. Result code={returnStatus}, message={returnMessage}.");
        return ( returnStatus, returnMessage );
    }

    /// <summary>
    /// Runs the same fetch as a refresh but only returns the result; Features is left unchanged and
    /// no event is published, though Errors is still reset and refilled.
    /// </summary>
    public Task< IList< Feature > > ConnectAndGetLicenseFeatures(string hostName, CancellationToken ct)
    {
        return this.CreateConnectAndGetLicenseFeaturesTask(hostName, ct);
    }

    /// <summary>
    /// Only one refresh runs at a time: a caller arriving while the stored task is still running
    /// gets that same task back. A finished task, whether completed, faulted or canceled, causes a
    /// new fetch to start.
    /// </summary>
    [ SuppressMessage( "ReSharper", "InconsistentlySynchronizedField", Justification = "Lock doesn't include reads, quote: 'Lock statements that use ParentClass.SyncRoot must exist on all classes that access the contained Collection.SyncRoot.'" ) ]
    public Task RefreshLicenseFeaturesAsync()
    {
        lock(LicenseManager.syncRoot)
        {
            Task currentTask = this.refreshLicenseFeaturesTask;
            if(currentTask is { IsCanceled: false, IsCompleted: false, IsFaulted: false })
            {
                return this.refreshLicenseFeaturesTask;
            }

            // With no server configured in the registry, the fetch queries the local machine.
            string licenseServerString = this.LicenseServerString ?? "localhost";

            // The stored task is the continuation, not the fetch itself, so it finishes normally
            // even when the fetch faulted, and awaiting it never rethrows the fetch's exception.
            this.refreshLicenseFeaturesTask = this.CreateConnectAndGetLicenseFeaturesTask(licenseServerString, CancellationToken.None)
                                                  .ContinueWith(result =>
                                                                {
                                                                    // Only a successful fetch replaces Features and
                                                                    // notifies listeners; after a failure the previous
                                                                    // feature list stays in place.
                                                                    if(result is { IsCanceled: false, IsCompleted: true, IsFaulted: false })
                                                                    {
                                                                        this.features.Clear();
                                                                        this.features.AddRange(result.Result);
                                                                        this.eventBus.GetEvent< LicensesChangedEvent >().Publish();
                                                                    }
                                                                });
            return this.refreshLicenseFeaturesTask;
        }
    }

    /// <summary>
    /// Refreshes the features and then reports them for the authenticated user's email. Any
    /// exception, including a failure to resolve IAuthenticationManager, is logged and swallowed.
    /// </summary>
    public async Task ReportLicensesAsync()
    {
        try
        {
            IAuthenticationManager authenticationViewModel = ServiceLocator.GetInstance< IAuthenticationManager >();
            string zenlelioId = authenticationViewModel.AuthenticatedUserEmail;

            await this.RefreshLicenseFeaturesAsync();

            // Each set keeps one feature per distinct identifier. For example, two features
            // sharing FulfillmentId F1 contribute one entry to the first set.
            IEnumerable< Feature > allFulfillmentLicenses =
                this.Features.Where(f => f.FulfillmentId.HasContent())
                    .DistinctBy(f => f.FulfillmentId);

            IEnumerable< Feature > allActivationLicenses =
                this.Features.Where(f => f.ActivationId.HasContent())
                    .DistinctBy(f => f.ActivationId);

            // ToLowerInvariant makes the "not available" placeholder match in any casing, so such
            // features are dropped from the host set.
            IEnumerable< Feature > allHostLicenses = this.Features.Where(f => f.HostId.HasContent() && f.HostId.ToLowerInvariant() != "not available")
                                                         .DistinctBy(f => f.HostId);
            // The three sets are concatenated without removing duplicates, so a feature that has
            // both a FulfillmentId and an ActivationId is reported twice.
            IEnumerable< Feature > licenses = allFulfillmentLicenses.Concat(allActivationLicenses).Concat(allHostLicenses);

            TelemetryHelper.ReportLicenses(zenlelioId, licenses);
        }
        catch(Exception ex)
        {
            logger.Error("Exception in ReportLicenses", ex);
        }
    }

    /// <summary>
    /// Wraps ConnectAsync with a 1000 ms limit. A timeout comes back as false with the Timeout
    /// text, and any other exception as false with its message; nothing propagates to the caller.
    /// </summary>
    public async Task< ( bool State, string Error ) > ConnectTcpPort(string hostName, int portNumber)
    {
        bool returnStatus = false;
        string returnMessage = null;

        int timeout = 1000;
        try
        {
            ( returnStatus, returnMessage ) = await this.ConnectAsync(hostName, portNumber, TimeSpan.FromMilliseconds(timeout));
        }
        catch(SocketException ex)
        {
            returnMessage = ex.Message;
        }
        catch(Exception ex)
        {
            returnMessage = ex.Message;
        }

        logger.Info($"Connect TCP port, host={hostName}, portNumber={portNumber}, timeout={timeout}ms. Status={returnStatus}, message={returnMessage}.");
        return ( returnStatus, returnMessage );
    }

    /// <summary>
    /// Order of checks: null gives Unknown and an empty array gives Free. If a publish date is
    /// given and some license has a maintenance date, the result is Activated only when at least
    /// one maintenance date falls after that date. Otherwise the result is Activated when any
    /// license counts as activated against Features.
    /// </summary>
    public LicenseState GetLicenseState(LicenseDataModel[] licenses, DateTime? publishDate = null)
    {
        if(licenses is null)
        {
            return LicenseState.Unknown;
        }

        if(licenses.Length == 0)
        {
            return LicenseState.Free;
        }

        // Logic depends on publish date being provided and a license with maintenance date being present.
        if(publishDate.HasValue
        && licenses.Any(l => l.HasMaintenanceDate(this.Features)))
        {
            // Is the product unactivated?
            if(!licenses.Any(f => f.IsMaintenanceDateAfterPublishDate(this.Features, publishDate.Value)))
            {
                // Example: with a publish date given, licenses whose maintenance dates all fall on
                // or before it end up here, even if they would otherwise count as activated.
                return LicenseState.Unactivated;
            }

            return LicenseState.Activated;
        }

        // Logic depends on maintenance date not being present on any licenses.
        if(!licenses.Any(l => l.IsActivated(this.Features)))
        {
            return LicenseState.Unactivated;
        }

        return LicenseState.Activated;
    }

    /// <summary>
    /// Builds a fresh list on every call and resets Errors first. The server query is awaited
    /// before the two synchronous sources append their features, so the list always holds server
    /// features first, then ActivationLibraryHelper, then HASP.
    /// </summary>
    private async Task< IList< Feature > > CreateConnectAndGetLicenseFeaturesTask(string hostName, CancellationToken ct)
    {
        List< Feature > licenseFeatures = [];
        this.Errors.Clear();
        await this.ConnectAndGetThalesLicenseFeatures(licenseFeatures, hostName, ct);
        this.GetFlexeraLicenseFeatures(licenseFeatures);
        this.haspApiHelper.GetFeatures(licenseFeatures);
        return licenseFeatures;
    }

    /// <summary>
    /// Runs the blocking provider calls on the thread pool. The token only stops the work if it is
    /// canceled before the delegate starts; once running, it goes to completion.
    /// </summary>
    private async Task ConnectAndGetThalesLicenseFeatures(List< Feature> licenseFeatures, string hostName, CancellationToken ct)
    {
        await Task.Run(() =>
                       {
                           string error = string.Empty;
                           ThalesLicenseProvider licenseProvider = new();
                           List< Zenlelio.Licensing.EnforcementNet.IFeature > detectedFeatures = [];
                           try
                           {
                               // If Initialize returns false, error stays empty, so the outcome is
                               // logged as success with zero features and nothing is added to
                               // Errors.
                               if(licenseProvider.Initialize(hostName))
                               {
                                   detectedFeatures = licenseProvider.GetAvailableFeatureList(out error);

                                   foreach(Zenlelio.Licensing.EnforcementNet.IFeature detectedFeature in detectedFeatures)
                                   {
                                       try
                                       {
                                           // A feature that fails to normalize, for example one
                                           // with an unparsable version, is logged and skipped so
                                           // the remaining features are still added.
                                           licenseFeatures.Add(ToNormalizedFeature(detectedFeature, hostName, false));
                                       }
                                       catch(Exception ex)
                                       {
                                           logger.Info($"Ignoring unexpected Thales feature '{detectedFeature.Name} {detectedFeature.Version}': {ex}");
                                       }
                                   }
                               }
                           }
                           catch(System.Net.Sockets.SocketException ex)
                           {
                               error = ex.Message;
                           }
                           catch(Exception ex)
                           {
                               error = ex.Message;
                           }
                           finally
                           {
                               // The provider is shut down whether the query succeeded or threw.
                               licenseProvider.Shutdown();
                           }

                           // An error from GetAvailableFeatureList or from a caught exception ends
                           // up in Errors; features added before the error stay in the list.
                           if(error.IsNullOrEmpty())
                           {
                               logger.Info($"Successfully connected and got {detectedFeatures.Count} Thales license features, host={hostName}.");
                               return;
                           }

                           logger.Warn(
                               $"Connect and get Thales license features failed, host={hostName}. Error={error}. Detected Thales license features {detectedFeatures.Count}.");
                           this.Errors.Add(error);
                       }, ct);
    }

    /// <summary>
    /// Appends features from ActivationLibraryHelper only once the named service is confirmed
    /// running with the version passed in. If the service check fails, the method logs and returns
    /// without adding to Errors; thrown exceptions are logged and their message is added to Errors.
    /// </summary>
    private void GetFlexeraLicenseFeatures(List< Feature > licenseFeatures)
    {
        try
        {
            bool serviceStarted = ServiceHelper.EnsureServiceIsRunning("FlexNet Licensing Service 64", new Version(11, 16, 6, 0));
            if(!serviceStarted)
            {
                logger.Error("FlexNet Licensing Service 64 service could not be started or is running in an incompatible version.");
                return;
            }
            
            List< Feature > flexeraLicenses = ActivationLibraryHelper.GetFlexeraLicenses();
            logger.Info($"Successfully connected and got {flexeraLicenses.Count} Flexera license features.");
            licenseFeatures.AddRange(flexeraLicenses);
        }
        catch(Exception ex)
        {
            logger.Warn($"Connect and get Flexera license features failed. Error={ex.Message}.", ex);
            this.Errors.Add(ex.Message);
        }
    }

    private async Task< ( bool status, string message) > ConnectAsync(string hostName, int portNumber, TimeSpan connectTimeout)
    {
        bool status = false;
        string returnMessage = null;
        // The source cancels itself after connectTimeout, which makes the pending ConnectAsync
        // throw OperationCanceledException; the client and source are both disposed afterwards.
        using(CancellationTokenSource cts = new(connectTimeout))
        {
            using(TcpClient tcpClient = new())
            {
                // Only the timeout is caught here; refused connections and DNS failures surface as
                // exceptions that ConnectTcpPort catches.
                ValueTask task = tcpClient.ConnectAsync(hostName, portNumber, cts.Token);
                try
                {
                    await task;
                    status = true;
                }
                catch(OperationCanceledException)
                {
                    status = false;
                    returnMessage = StringResources.Timeout;
                }
            }
        }

        return ( status, returnMessage );
    }

    /// <summary>
    /// Handler for DongleChangedEvent; it starts a refresh and returns without waiting, so the
    /// event publisher is not blocked.
    /// </summary>
    private void RefreshLicenseFeatures()
    {
        logger.Info("Refreshing features...");
        this.RefreshLicenseFeaturesAsync();
    }

    /// <summary>
    /// Maps a provider feature to Feature, passing its ActivationId and the host name as the source
    /// id. The self-consumed flag comes from the caller and is false for server features.
    /// </summary>
    private static Feature ToNormalizedFeature( Zenlelio.Licensing.EnforcementNet.IFeature feature, string sourceId, bool isSelfConsumed)
    {
        DateTime startDate = ConvertStringToDateTime(feature.Startdate);
        DateTime endDate = ConvertStringToDateTime(feature.Expirydate);
        bool isLocalLicense = IsLocalLicense(feature.LicenseMode);
        string licenseMode = ConvertToLicenseMode(feature.LicenseMode);
        // An empty version becomes 0.0. "2.1" parses, but a single number such as "5" or any
        // non-numeric text makes Version throw, which the caller catches.
        Version version = string.IsNullOrEmpty(feature.Version) ? new Version(0, 0) : new Version(feature.Version);
        return new Feature(feature.Name, version, feature.Consumed, feature.NumLicenses, feature.ActivationId, string.Empty, string.Empty, startDate, endDate,
                           sourceId, isLocalLicense, licenseMode, isSelfConsumed, false);
    }

    /// <summary>
    /// Empty or unparsable text becomes DateTime.MaxValue, so a feature with no readable date is
    /// treated as never ending; for example, "abc" yields MaxValue.
    /// </summary>
    private static DateTime ConvertStringToDateTime(string dateString)
    {
        if(string.IsNullOrEmpty(dateString))
        {
            return DateTime.MaxValue;
        }

        try
        {
            return Convert.ToDateTime(dateString, CultureInfo.InvariantCulture);
        }
        catch
        {
            return DateTime.MaxValue;
        }
    }

    /// <summary>
    /// Only the exact text "On-premise Network" counts as non-local; "On-premise Standalone", an
    /// unknown mode and null all return true.
    /// </summary>
    private static bool IsLocalLicense(string licenseMode)
    {
        return licenseMode != "On-premise Network";
    }

    /// <summary>
    /// Exact, case-sensitive matches only; any other text, including null, maps to the Unknown
    /// label.
    /// </summary>
    private static string ConvertToLicenseMode(string licenseMode)
    {
        return licenseMode switch
               {
                   "On-premise Network"    => StringResources.Network,
                   "On-premise Standalone" => StringResources.Local,
                   _                       => StringResources.Unknown
               };
    }
}
