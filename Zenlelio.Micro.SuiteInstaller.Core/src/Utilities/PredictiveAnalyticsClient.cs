using System.DirectoryServices;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using Zenlelio.Micro.PredictiveAnalyticsLogger;
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Job;
using Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.PredictiveAnalytics;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities;

/// <summary>
/// Predictive analytics client.
/// </summary>
public class PredictiveAnalyticsClient : IPredictiveAnalyticsClient
{
    #region Private fields

    private readonly IPredictiveAnalyticsLogger predictiveAnalyticsLogger;
    private readonly PaDataCollector             paDataCollector;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public PredictiveAnalyticsClient()
    {
        // Version and fingerprint are computed once here, so the constructor does directory and
        // assembly lookups and can throw if they fail.
        this.paDataCollector = new PaDataCollector(
            ServiceLocator.GetInstance<IDataModelService>(),
            GetMisadexVersion(),
            GetFingerprint());

        this.predictiveAnalyticsLogger = PredictiveAnalyticsLoggerFactory.GetLogger();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Report start of MISADEX.
    /// </summary>
    /// <param name="cultureName">culture name that should be used for the UI</param>
    /// <param name="zenlelioId">UPN from ZENLELIO-ID server</param>
    public void ReportMisadexStart(string cultureName, string zenlelioId)
    {
        // Fire and forget: the start report runs on the thread pool and the caller does not wait;
        // exceptions stay inside the unobserved task. The culture and id parameters are not passed
        // on.
        Task.Run(async () =>
        {
            this.predictiveAnalyticsLogger.LogData(await this.paDataCollector.GetMisadexStartAsync());
        });
    }

    /// <summary>
    /// Report completion of an installation.
    /// </summary>
    /// <param name="job"></param>
    /// <param name="jobResult"></param>
    public void ReportInstallationComplete(Job.Job job, JobResult jobResult)
    {
        this.predictiveAnalyticsLogger.LogData(this.paDataCollector.GetInstallationComplete(job, jobResult));
    }

    /// <summary>
    /// Report self upgrade
    /// </summary>
    /// <param name="installedVersion"></param>
    /// <param name="requiredVersion"></param>
    public void ReportSelfUpdate(Version? installedVersion, Version? requiredVersion)
    {
        // The nullable versions are forwarded with the null-forgiving operator, so null can reach
        // the collector.
        this.paDataCollector.NotifySelfUpdate(installedVersion!, requiredVersion!);
    }

    /// <summary>
    /// Report self upgrade postponed
    /// </summary>
    /// <param name="installedVersion"></param>
    /// <param name="requiredVersion"></param>
    public void ReportSelfUpdatePostponed(Version? installedVersion, Version? requiredVersion)
    {
        this.paDataCollector.NotifySelfUpdatePostponed(installedVersion!, requiredVersion!);
    }

    /// <summary>
    /// Report start of download process
    /// </summary>
    /// <param name="sourceUri"></param>
    public void ReportStartDownload(Uri sourceUri)
    {
        this.paDataCollector.NotifyStartDownload(sourceUri);
    }

    /// <summary>
    /// Report help info.
    /// </summary>
    /// <param name="helpContextId"></param>
    /// <param name="helpInitiatedBy"></param>
    public void ReportHelpInfo(string helpContextId, string helpInitiatedBy)
    {
        this.predictiveAnalyticsLogger.LogData(this.paDataCollector.GetReportHelpInfo(helpContextId, helpInitiatedBy));

    }

    /// <summary>
    /// Report download event.
    /// </summary>
    /// <param name="sourceUri"></param>
    /// <param name="duration"></param>
    /// <param name="size"></param>
    /// <param name="isSuccess"></param>
    /// <param name="purpose"></param>
    public void ReportDownloadFinished(Uri sourceUri, TimeSpan? duration, bool isSuccess, string purpose, long? size = null)
    {
        this.predictiveAnalyticsLogger.LogData(this.paDataCollector.GetDownloadComplete(sourceUri, duration, isSuccess, purpose, size));
    }

    /// <summary>
    /// Reports the given licenses.
    /// </summary>
    public void ReportLicenses(string zenlelioId, IEnumerable<Feature> features)
    {
        // Only features that are not additional licenses are reported, one log entry each.
        foreach (var feature in features)
        {
            if (MisadexDataCollector.IsFeatureNotAdditionalLicense(feature))
            {
                this.predictiveAnalyticsLogger.LogData(this.paDataCollector.GetReportLicenses(zenlelioId, feature));
            }
        }
    }

    #endregion

    #region Private methods

    private static Version GetMisadexVersion()
    {
        // Version comes from the assembly that defines ITelemetryClient, falling back to the
        // executing assembly.
        return (Assembly.GetAssembly(typeof(ITelemetryClient)) ?? Assembly.GetExecutingAssembly()).GetName().Version!;
    }

    private static string? GetFingerprint()
    {
        // Reads the objectSID of the first child of the local machine's WinNT entry; an empty
        // array is used if the value is null.
        var machineSid = (byte[])(new DirectoryEntry("WinNT://" + Environment.MachineName + ",Computer").Children.Cast<DirectoryEntry>().First().InvokeGet("objectSID") ?? new byte[0]);
        // The fingerprint is the hex of the first four bytes of the SHA-256 of the domain SID
        // string, so it stays the same across runs.
        var domainSid = new SecurityIdentifier(machineSid, 0).AccountDomainSid?.Value;
        return domainSid == null ? null : BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(domainSid)), 0).ToString("X");
    }
    #endregion
}
