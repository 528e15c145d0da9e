using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Zenlelio.Micro.PredictiveAnalyticsLogger;
using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Job;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.PredictiveAnalytics;

/// <summary>
///     This class deals with preparing the PA data.
/// </summary>
[ExcludeFromCodeCoverage]
public class PaDataCollector
{
    #region Constructor

    /// <summary>
    ///     Initializes a new instance of <see cref="PaDataCollector" />.
    /// </summary>
    /// <param name="dataModelService">IDataModelService instance.</param>
    /// <param name="misadexVersion">Version of misadex engine.</param>
    /// <param name="fingerprint">Finger print of the device.</param>
    public PaDataCollector(IDataModelService dataModelService, Version misadexVersion, string fingerprint)
    {
        // misadexVersion must not be null. It is turned into a string once here and stamped on every
        // record this collector builds.
        this.dataModelService = dataModelService;
        this.fingerprint = fingerprint;
        this.misadexVersion = misadexVersion.ToString();
    }

    #endregion

    #region Predictive Data Generators

    #region Fields

    /// <summary>
    /// An empty string means the IP has not been resolved yet. Once GetMisadexStartAsync has run, it
    /// holds either the formatted address or "n.a.". GetInstallationComplete sends whatever is
    /// here, which is empty if it runs before any start record.
    /// </summary>
    private string publicIp = string.Empty;
    private Version selfUpdateInstalledVersion;
    private Version selfUpdateRequiredVersion;
    private Version selfUpdatePostponedInstalledVersion;
    private Version selfUpdatePostponedRequiredVersion;

    #endregion

    #region Properties

    /// <summary>
    /// Either version alone is enough to count as a self update.
    /// </summary>
    private bool IsSelfUpdate => selfUpdateInstalledVersion is not null || selfUpdateRequiredVersion is not null;
    private bool IsSelfUpdatePostponed => selfUpdatePostponedInstalledVersion is not null ||
                                          selfUpdatePostponedRequiredVersion is not null;

    #endregion

    #region Public Methods

    /// <summary>
    ///     Creates PA Predictive data for MISADEX Start.
    /// </summary>
    /// <returns>Predictive data for MISADEX start.</returns>
    public async Task<PredictiveData> GetMisadexStartAsync()
    {
        // Stored under the hash of "MISADEX_InstallationStart". Calling this again overwrites the
        // earlier start instant.
        PersistStartTime("MISADEX_Installation", "Start");
        var additionalParameters = CreateDefaultAdditionalParameters("Start");

        // Resolved only on the first start record. A null address is formatted as "n.a.", which is
        // not empty, so a failed lookup is cached and not retried.
        if (publicIp == string.Empty)
            publicIp = IpFormatter(await GetClientPublicIpAsync());

        additionalParameters.Add("ClientPublicIp", publicIp);
        additionalParameters.Add("InstalledSoftwarePackages", GetInstalledProducts());

        var predictiveData = CreatePredictiveData("MISADEX_Installation", additionalParameters);

        return predictiveData;
    }

    /// <summary>
    ///     Notifies the PA logger about a self update.
    /// </summary>
    /// <param name="installedVersion">The installed version of the SI.</param>
    /// <param name="requiredVersion">The version we will self update to.</param>
    public void NotifySelfUpdate(Version installedVersion, Version requiredVersion)
    {
        selfUpdateInstalledVersion = installedVersion;
        selfUpdateRequiredVersion = requiredVersion;
    }

    /// <summary>
    ///     Notifies the PA logger about a postponed self update.
    /// </summary>
    /// <param name="installedVersion">The installed version of the SI.</param>
    /// <param name="requiredVersion">The version we will self update to.</param>
    public void NotifySelfUpdatePostponed(Version installedVersion, Version requiredVersion)
    {
        selfUpdatePostponedInstalledVersion = installedVersion;
        selfUpdatePostponedRequiredVersion = requiredVersion;
    }

    /// <summary>
    ///     Called when a download for Uri is initiated.
    /// </summary>
    /// <param name="sourceUri">Uri of the source.</param>
    public void NotifyStartDownload(Uri sourceUri) => PersistStartTime("MISADEX_Package_Download", sourceUri.ToString());

    /// <summary>
    ///     Called when a the download is complete.
    /// </summary>
    /// <param name="sourceUri">Downloaded file's source Uri.</param>
    /// <param name="duration">Duration of the download.</param>
    /// <param name="isSuccess">Was the download successful.</param>
    /// <param name="purpose">This purpose of download.</param>
    /// <param name="size">Size of the zip.</param>
    /// <returns>Predictive data instance.</returns>
    public PredictiveData GetDownloadComplete(Uri sourceUri, TimeSpan? duration, bool isSuccess,
        string purpose, long? size = null)
    {
        // The key must be built from the same sourceUri.ToString() value used by
        // NotifyStartDownload. Retrieval removes the entry, so a second completion for the same
        // Uri gets null and falls back to a single "now" timestamp.
        var startTimeUtc = RetrieveStartTime("MISADEX_Package_Download", sourceUri.ToString());
        var additionalParameters = CreateDefaultAdditionalParameters("Complete");
        // This DNS lookup is synchronous. Several addresses are joined with spaces, and any lookup
        // failure becomes "n.a.".
        additionalParameters.Add("HostIp", IpFormatter(GetHostIp(sourceUri.AbsoluteUri)));
        additionalParameters.Add("Uri", sourceUri.AbsoluteUri);
        additionalParameters.Add("IsDownloadOnly", ApplicationEnvironment.DownloadOnly);
        additionalParameters.Add("Success", isSuccess);
        // Size and Duration are added only when supplied. Duration is truncated to whole seconds,
        // so 2.9 s is sent as 2.
        if (size is not null) additionalParameters.Add("Size", size);
        if (duration is not null) additionalParameters.Add("Duration", (int)duration.Value.TotalSeconds);
        var predictiveData = CreatePredictiveData("MISADEX_Package_Download", additionalParameters, startTimeUtc);

        return predictiveData;
    }

    /// <summary>
    ///     Called when a installation or uninstallation is completed.
    /// </summary>
    /// <param name="job">Job instance.</param>
    /// <param name="jobResult">Result of the job completed.</param>
    /// <returns>Predictive data instance.</returns>
    public PredictiveData GetInstallationComplete(Job.Job job, JobResult jobResult)
    {
        var additionalParameters = CreateDefaultAdditionalParameters("Complete");
        additionalParameters.Add("ClientPublicIp", publicIp);
        // Success and IsInstallJob are sent as strings ("True"/"False") here, while the download
        // record sends Success as a bool.
        additionalParameters.Add("Success", jobResult.Success.ToString());
        additionalParameters.Add("IsInstallJob", (job is InstallJob).ToString());
        additionalParameters.Add("PackageId", job.Package.Id);
        additionalParameters.Add("PackageDescription", job.Package.Name);
        additionalParameters.Add("PackageVersion", job.Package.Version?.ToString());
        // Each broken link in these null-conditional chains yields a null value, but the key is
        // still present in the record.
        additionalParameters.Add("ProductId", job.Package.Parent?.Parent?.Id);
        additionalParameters.Add("ProductName", job.Package.Category?.ProductVersion?.Product?.Name);
        additionalParameters.Add("ProductVersion", job.Package.Category?.ProductVersion?.Version);

        var predictiveData = CreatePredictiveData("MISADEX_Package_Installation", additionalParameters);

        return predictiveData;
    }

    /// <summary>
    ///     Used to create PA predictive data for each license successfully usage and installed in instrument.
    /// </summary>
    /// <param name="zenlelioId">User's ZenlelioId instance.</param>
    /// <param name="feature">Feature used.</param>
    /// <returns>PA Predictive data.</returns>
    public PredictiveData GetReportLicenses(string zenlelioId, Feature feature)
    {
        var additionalParameters = CreateDefaultAdditionalParameters("Complete");
        additionalParameters.Add("License", feature.Name);

        var predictiveData = CreatePredictiveData("MISADEX_License", additionalParameters);

        return predictiveData;
    }

    /// <summary>
    ///     Report help info.
    /// </summary>
    /// <param name="helpContextId">ID of the help context.</param>
    /// <param name="helpInitiatedBy">User from where the help was invoked.</param>
    /// <returns>Predictive data.</returns>
    public PredictiveData GetReportHelpInfo(string helpContextId, string helpInitiatedBy)
    {
        // Built without CreateDefaultAdditionalParameters, so this record has Fingerprint but no
        // Action. Null or empty context and initiator values are left out entirely.
        var predictiveData = GetBasicPredictiveData("HelpInfo");
        predictiveData.AdditionalParameters.Add("Fingerprint", fingerprint);
        if (!string.IsNullOrEmpty(helpContextId))
            predictiveData.AdditionalParameters.Add("HelpContextId", helpContextId);

        if (!string.IsNullOrEmpty(helpInitiatedBy))
            predictiveData.AdditionalParameters.Add("HelpInitiatedBy", helpInitiatedBy);

        return predictiveData;
    }

    #endregion

    #endregion

    #region Private Methods

    /// <summary>
    /// The key is the hash of the concatenated parts. ("ab", "c") and ("a", "bc") therefore share a
    /// key, and a null array hashes like an empty string. String hashes differ between processes in
    /// .NET, so these keys are meaningful only in memory.
    /// </summary>
    private static int GetStartTimeKey(string[] compositeKey) =>
        (compositeKey is not null
            ? compositeKey.Aggregate(new StringBuilder(), (sb, s) => sb.Append(s), sb => sb.ToString())
            : string.Empty).GetHashCode();

    /// <summary>
    /// A null address gives "n.a."; otherwise it is formatted as a one-element array.
    /// </summary>
    private static string IpFormatter(IPAddress ip) => ip is not null
        ? IpFormatter(new[]
        {
            ip
        })
        : NotAvailable;

    private static string IpFormatter(IPAddress[] ips)
    {
        if (ips is null || ips.Length == 0) return NotAvailable;

        var formattedIp = string.Empty;
        foreach (var ip in ips)
            formattedIp = $"{formattedIp}{ip} ";

        return formattedIp.TrimEnd();
    }

    private static async Task<IPAddress> GetClientPublicIpAsync()
    {
        return null;
    }

    /// <summary>
    /// Any failure, from an unparsable URL to a DNS error, returns null, which the caller formats
    /// as "n.a.".
    /// </summary>
    private static IPAddress[] GetHostIp(string url)
    {
        try
        {
            var uri = new Uri(url);
            var ipList = Dns.GetHostAddresses(uri.Host);
            return ipList;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A null dictionary yields a record that carries only the basic fields.
    /// </summary>
    private PredictiveData CreatePredictiveData(string displayInfoValue,
        Dictionary<string, object> additionalParameters, DateTime? startTime = null)
    {
        var predictiveData = GetBasicPredictiveData(displayInfoValue, startTime);
        if (additionalParameters != null)
            foreach (var item in additionalParameters)
                predictiveData.AdditionalParameters.Add(item.Key, item.Value);

        return predictiveData;
    }

    /// <summary>
    /// With a start time the record spans start to now. Without one, it carries only the current
    /// UTC time.
    /// </summary>
    private PredictiveData GetBasicPredictiveData(string displayInfoValue,
        DateTime? startTime = null) =>
        startTime is not null
            ? new PredictiveData(
                Product,
                misadexVersion,
                ProfileId,
                displayInfoValue,
                startTime.Value,
                DateTime.UtcNow)
            : new PredictiveData(
                Product,
                misadexVersion,
                ProfileId,
                displayInfoValue,
                DateTime.UtcNow);

    /// <summary>
    /// Every record except HelpInfo starts from these two keys, so callers must not add Action or
    /// Fingerprint again.
    /// </summary>
    private Dictionary<string, object> CreateDefaultAdditionalParameters(string actionValue) =>
        new()
        {
            { "Action", actionValue },
            { "Fingerprint", fingerprint }
        };

    /// <summary>
    /// Only products with IsInstalled set, and within them only installed packages, are listed. A
    /// product with no installed packages still appears, with an empty Packages list.
    /// </summary>
    private List<Dictionary<string, object>> GetInstalledProducts()
    {
        var allInstalledProducts = new List<Dictionary<string, object>>();
        foreach (var productVersion in dataModelService.InstalledProducts)
        {
            if (!productVersion.IsInstalled)
                continue;

            var installedProduct = new Dictionary<string, object>
            {
                { "ProductId", productVersion.Id },
                { "ProductVersion", productVersion.InstalledVersion },
                { "ProductName", productVersion.Name }
            };

            var packages = new List<object>();
            foreach (var package in productVersion.AllPackages)
            {
                if (!package.IsInstalled)
                    continue;

                var packageDetails = new Dictionary<string, object>
                {
                    { "PackageId", package.Id },
                    { "PackageDescription", package.Name },
                    { "PackageVersion", package.Version?.ToString() }
                };

                packages.Add(packageDetails);
            }

            installedProduct.Add("Packages", packages);
            allInstalledProducts.Add(installedProduct);
        }

        return allInstalledProducts;
    }

    private void PersistStartTime(params string[] compositKeyValues) => PersistStartTime(GetStartTimeKey(compositKeyValues));

    private DateTime? RetrieveStartTime(params string[] compositKeyValues) =>
        RetrieveStartTime(GetStartTimeKey(compositKeyValues));

    /// <summary>
    /// Overwrites any earlier start for the same key, so only the most recent start is kept.
    /// </summary>
    private void PersistStartTime(int key)
    {
        var startTime = DateTime.UtcNow;

        lock (startTimesLock)
        {
            if (startTimes.ContainsKey(key))
                startTimes[key] = startTime;
            else
                startTimes.Add(key, startTime);
        }
    }

    /// <summary>
    /// One-shot read: the entry is removed so completed downloads do not accumulate. An unknown key
    /// returns null.
    /// </summary>
    private DateTime? RetrieveStartTime(int key)
    {
        lock (startTimesLock)
        {
            if (startTimes.ContainsKey(key))
            {
                var startTime = startTimes[key];
                startTimes.Remove(key);
                return startTime;
            }
        }

        return null;
    }

    #endregion

    #region Constants

    private const string Product = "MISADEX";
    private const string ProfileId = "MISADEXSuiteInstaller";
    /// <summary>
    /// Sentinel for any address that could not be determined. It is also what stops
    /// GetMisadexStartAsync from retrying.
    /// </summary>
    private const string NotAvailable = "n.a.";
    private const string PublicIpServiceUrl = "https://api.ipify.org";
    private const bool EnableGetPublicIp = false;

    #endregion
    private readonly string fingerprint;
    private readonly string misadexVersion;
    private readonly Dictionary<int, DateTime> startTimes = new();
    private readonly object startTimesLock = new();
    private readonly IDataModelService dataModelService;
}
