/*
 * Sends installer usage events to Azure Application Insights. The constructor works out a
 * per-machine fingerprint, a new session GUID and the component version, and sets up a single
 * telemetry client. Each public Report method packs its arguments into a string dictionary and
 * passes it to SendEvent. SendEvent adds the shared identifiers and fixed product properties to an
 * EventTelemetry and tracks it. Failures inside SendEvent are logged rather than thrown. Dispose
 * flushes the client, so it should run before the process exits or buffered events can be lost.
 */
#region using
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using log4net;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Job;
#endregion

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities
{
    public class AppInsightsClient : ITelemetryClient, IDisposable
    {
        /// <summary>
        /// Holds the instrumentation key plus the ingestion and live endpoints; it is assigned to
        /// the telemetry configuration in the constructor.
        /// </summary>
        private const string ConnectionString = "InstrumentationKey=00000000-0000-0000-0000-000000000000;" +
                                                "IngestionEndpoint=https://westeurope-5.in.applicationinsights.azure.com/;" +
                                                "LiveEndpoint=https://westeurope.livediagnostics.monitor.azure.com/";

        /// <summary>
        /// The machine's account-domain SID string. It is sent as user id, device id and
        /// InstallationId on every event, so all events from one machine share it. It is null when
        /// the SID has no domain part.
        /// </summary>
        private readonly string fingerPrint;
        /// <summary>
        /// A new GUID is generated per instance, so each client lifetime reports as a separate
        /// session.
        /// </summary>
        private readonly string sessionId;
        private readonly Microsoft.ApplicationInsights.TelemetryClient telemetryClient;
        private readonly string version;
        private readonly TelemetryContext context = new TelemetryContext();
        private readonly bool isCLIVersion;

        public AppInsightsClient(bool isCLIVersion)
        {
            // Uses the WinNT directory provider to read objectSID from the first child entry of
            // the local computer. AccountDomainSid drops the trailing relative identifier, which
            // leaves a value that names the machine rather than that one account.
            SecurityIdentifier domainSid = new SecurityIdentifier((byte[]) new DirectoryEntry("WinNT://" + Environment.MachineName + ",Computer").Children.Cast<DirectoryEntry>().First().InvokeGet("objectSID") ?? new byte[0], 0).AccountDomainSid;
            fingerPrint = domainSid?.Value;

            sessionId = Guid.NewGuid().ToString();

            // Takes the version of the assembly that defines ITelemetryClient, falling back to the
            // executing assembly. The version is null if the assembly name carries none.
            Assembly assembly = Assembly.GetAssembly(typeof(ITelemetryClient)) ?? Assembly.GetExecutingAssembly();
            version = assembly.GetName().Version?.ToString();
            this.isCLIVersion = isCLIVersion;

            TelemetryConfiguration configuration = TelemetryConfiguration.CreateDefault();
            configuration.ConnectionString = ConnectionString;
            // With a debugger attached, developer mode makes the channel send each item at once
            // instead of batching, so events show up while debugging.
            configuration.TelemetryChannel.DeveloperMode = System.Diagnostics.Debugger.IsAttached;
            telemetryClient = new Microsoft.ApplicationInsights.TelemetryClient(configuration);

            context.User.Id = fingerPrint;
            context.Session.Id = sessionId;
            context.Device.Id = fingerPrint;
            context.Device.OperatingSystem = RuntimeInformation.OSDescription;
            context.Component.Version = version;
        }

        /// <summary>
        /// Flush pushes buffered events to the channel. The 250 ms sleep then blocks briefly so
        /// queued sends have a moment to go out before the caller moves on to shutdown.
        /// </summary>
        public void Dispose()
        {
            telemetryClient.Flush();
            Thread.Sleep(250);
        }

        /// <summary>
        /// The caller chooses the event name, and the text goes into a single Message property.
        /// </summary>
        public void Message(string eventType, string message)
        {
            var properties = new Dictionary<string, string> { { "Message", message } };
            SendEvent(eventType, properties);
        }

        public void ReportMISADEXStart(string cultureName, string zenlelioId)
        {
            var properties = new Dictionary<string, string> { { "Culture", cultureName }, { "ZenlelioId", zenlelioId } };
            SendEvent("MISADEX Start", properties);
        }

        /// <summary>
        /// Everything runs inside try, so a null exception or a failure while reading its members
        /// is logged and not rethrown to the reporting code.
        /// </summary>
        public void ReportException(Exception exception)
        {
            try
            {
                var properties = new Dictionary<string, string>
                                 {
                                     { "Exception", exception.Message },
                                     { "StackTrace", exception.StackTrace },
                                     { "Source", exception.Source },
                                     { "InnerException", exception.InnerException?.ToString() }
                                 };
                SendEvent("Exception", properties);
            }
            catch (Exception e)
            {
                logger.Error("ReportException threw exception", e);
            }
        }

        /// <summary>
        /// Package and Package.PackageMetadata must be non-null, because they are dereferenced
        /// outside any try. The optional chains (Parent, Category, ProductVersion, Version) produce
        /// null values instead of throwing. IsInstallJob records whether the job is an InstallJob.
        /// </summary>
        public void ReportInstallationComplete(Job.Job job, JobResult jobResult)
        {
            var properties = new Dictionary<string, string>
                             {
                                 { "Success", jobResult.Success.ToString() },
                                 { "Error", jobResult.ErrorInfo },
                                 { "JobDescription", job.Description },
                                 { "JobDuration", job.Duration.ToString() },
                                 { "PackageId", job.Package.Id },
                                 { "PackageDescription", job.Package.Name },
                                 { "PackageVersion", job.Package.Version?.ToString() },
                                 { "PackagePublisher", job.Package.Publisher },
                                 { "DownloadUrl", job.Package.PackageMetadata.DownloadUrl },
                                 { "ProductId", job.Package.Parent?.Parent?.Id },
                                 { "ProductName", job.Package.Category?.ProductVersion?.Product?.Name },
                                 { "ProductVersion", job.Package.Category?.ProductVersion?.Version?.ToString() },
                                 { "IsInstallJob", (job is InstallJob).ToString() }
                             };
            SendEvent("InstallationComplete", properties);
        }

        /// <summary>
        /// Either version may be null here, in which case the property value is null.
        /// </summary>
        public void ReportSelfUpdate(Version installedVersion, Version requiredVersion)
        {
            var properties = new Dictionary<string, string>
                             {
                                 { "InstalledVersion", installedVersion?.ToString() },
                                 { "RequiredVersion", requiredVersion?.ToString() }
                             };
            SendEvent("Self Update", properties);
        }

        /// <summary>
        /// Unlike ReportSelfUpdate, both versions must be non-null, because ToString is called on
        /// them directly.
        /// </summary>
        public void ReportSelfUpdatePostponed(Version installedVersion, Version requiredVersion)
        {
            var properties = new Dictionary<string, string>
                             {
                                 { "InstalledVersion", installedVersion.ToString() },
                                 { "RequiredVersion", requiredVersion.ToString() }
                             };
            SendEvent("Postponed Self Update", properties);
        }

        public void ReportCultureChange(string cultureName)
        {
            var properties = new Dictionary<string, string>
                             {
                                 { "NewCulture", cultureName }
                             };
            SendEvent("Culture changed", properties);
        }

        /// <summary>
        /// sourceUri must be non-null and absolute, because AbsoluteUri throws for a relative Uri.
        /// </summary>
        public void ReportDownload(Uri sourceUri, string purpose)
        {
            var properties = new Dictionary<string, string>
                             {
                                 { "SourceUri", sourceUri.AbsoluteUri },
                                 { "Purpose", purpose }
                             };
            SendEvent("Package download", properties);
        }

        public void ReportStartDownload(Uri sourceUri)
        {
            var properties = new Dictionary<string, string>
                             {
                                 { "SourceUri", sourceUri.AbsoluteUri }
                             };
            SendEvent("Download started", properties);
        }

        /// <summary>
        /// The whole installation log text is sent as one property value.
        /// </summary>
        public void ReportFailedInstallation(int exitCode, string installationLogContent)
        {
            var properties = new Dictionary<string, string>
                             {
                                 { "ExitCode", exitCode.ToString() },
                                 { "InstallationLog", installationLogContent }
                             };
            SendEvent("Installation failed", properties);
        }

        public void ReportUserAuthentication(string zenlelioId)
        {
            var properties = new Dictionary<string, string> { { "ZenlelioId", zenlelioId } };
            SendEvent("User authentication", properties);
        }

        /// <summary>
        /// Sends one event per feature, each repeating the same id. An empty sequence sends
        /// nothing.
        /// </summary>
        public void ReportLicenses(string zenlelioId, IEnumerable<Infrastructure.Licensing.Feature> features)
        {
            foreach (Infrastructure.Licensing.Feature feature in features)
            {
                var properties = new Dictionary<string, string>
                                 {
                                     {"ZENLELIO ID", zenlelioId},
                                     {"Fulfillment ID", feature.FulfillmentId},
                                     {"Host ID", feature.HostId},
                                     {"Activation ID", feature.ActivationId}
                                 };
                SendEvent("ZENLELIO License", properties);
            }
        }

        /// <summary>
        /// This is the only path to telemetryClient. Any exception, from logging through tracking,
        /// is caught and logged, so callers only see failures that happen while they build their
        /// dictionaries.
        /// </summary>
        private void SendEvent(string eventName, Dictionary<string, string> properties)
        {
            try
            {
                logger.Info(string.Format(CultureInfo.InvariantCulture,
                        "Sending event '{0}' with {1} properties to azure telemetry host",
                        eventName,
                        properties.Count));

                var eventTelemetry = new EventTelemetry(eventName);
                eventTelemetry.Context.User.Id = fingerPrint;
                eventTelemetry.Context.Session.Id = sessionId;
                eventTelemetry.Context.Device.Id = fingerPrint;
                eventTelemetry.Context.Device.OperatingSystem = RuntimeInformation.OSDescription;
                eventTelemetry.Context.Component.Version = version;
                // DateTimeOffset.Now stamps local time together with its offset.
                eventTelemetry.Timestamp = DateTimeOffset.Now;
                // The fixed properties are added first with Add, into a fresh EventTelemetry whose
                // property bag starts empty, so these keys can't collide.
                eventTelemetry.Properties.Add("Organisation", "ZENLELIO Microscopy");
                eventTelemetry.Properties.Add("Product", "MISADEX");
                eventTelemetry.Properties.Add("IsCLIVersion", isCLIVersion.ToString());
                eventTelemetry.Properties.Add("Version", version);
                eventTelemetry.Properties.Add("SessionId", sessionId);
                eventTelemetry.Properties.Add("InstallationId", fingerPrint);
                foreach (KeyValuePair<string, string> kvp in properties)
                {
                    // The indexer is used here instead of Add, so a caller key that matches a
                    // fixed one overwrites it instead of throwing. For example, a caller "Version"
                    // of "2.0" replaces the assembly version.
                    eventTelemetry.Properties[kvp.Key] = kvp.Value;
                }

                telemetryClient.TrackEvent(eventTelemetry);
            }
            catch (Exception e)
            {
                logger.Error("Exception in SendEvent()", e);
            }
        }

        /// <summary>
        /// A static logger shared by all instances.
        /// </summary>
        private static readonly ILog logger = LoggerFactory.GetLogger();
    }
}
