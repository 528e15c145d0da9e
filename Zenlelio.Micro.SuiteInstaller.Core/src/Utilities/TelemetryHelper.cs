/*
 * Static entry points that forward reporting calls to the telemetry client and the predictive
 * analytics client, each resolved from the service locator on every read. A failed resolution
 * yields null, so that sink silently skips the event. Some events reach both sinks. Exceptions,
 * enqueued downloads, culture changes, failed installations and user authentication reach only
 * telemetry, and finished downloads reach only predictive analytics.
 */
using System.Globalization;
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Job;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities;

internal static class TelemetryHelper
{
    #region Private properties

    /// <summary>
    /// Any exception from resolution, such as a missing registration or an unset container, is
    /// swallowed and returns null.
    /// </summary>
    private static ITelemetryClient? TelemetryClient
    {
        get
        {
            try
            {
                return ServiceLocator.GetInstance<ITelemetryClient>();
            }
            catch
            {
                return null;
            }
        }
    }

    private static IPredictiveAnalyticsClient? PredictiveAnalyticsClient
    {
        get
        {
            try
            {
                return ServiceLocator.GetInstance<IPredictiveAnalyticsClient>();
            }
            catch
            {
                return null;
            }
        }
    }

    #endregion

    #region Public methods

    public static void ReportMISADEXStart(CultureInfo culture, string userEmail)
    {
        // A null culture is reported as "Auto"; the same culture name and user address go to both
        // sinks.
        TelemetryClient?.ReportMISADEXStart(culture?.Name ?? "Auto", userEmail);
        PredictiveAnalyticsClient?.ReportMisadexStart(culture?.Name ?? "Auto", userEmail);
    }

    public static void ReportException(this Exception ex)
    {
        TelemetryClient?.ReportException(ex);
    }

    public static void ReportStartDownload(this Uri uri)
    {
        TelemetryClient?.ReportStartDownload(uri);
        PredictiveAnalyticsClient?.ReportStartDownload(uri);
    }

    public static void ReportDownloadEnqueued(this Uri uri, string purpose, long? size = null)
    {
        // Only the URI and purpose are passed on; size is accepted but not forwarded.
        TelemetryClient?.ReportDownload(uri, purpose);
    }

    public static void ReportDownloadFinished(this Uri uri, TimeSpan? duration, bool isSuccess, string purpose, long? size = null)
    {
        // Finished downloads go to predictive analytics only, with duration, outcome and optional
        // size.
        PredictiveAnalyticsClient?.ReportDownloadFinished(uri, duration, isSuccess, purpose, size);
    }

    public static void ReportSelfUpdate(Version? installedVersion, Version? requiredVersion)
    {
        TelemetryClient?.ReportSelfUpdate(installedVersion, requiredVersion);
        // The predictive analytics client passes these nullable versions on with null-forgiving
        // operators.
        PredictiveAnalyticsClient?.ReportSelfUpdate(installedVersion, requiredVersion);
    }

    public static void ReportSelfUpdatePostponed(Version? installedVersion, Version? requiredVersion)
    {
        TelemetryClient?.ReportSelfUpdatePostponed(installedVersion, requiredVersion);
        PredictiveAnalyticsClient?.ReportSelfUpdatePostponed(installedVersion, requiredVersion);
    }

    public static void ReportInstallationComplete(this Job.Job job, JobResult jobResult)
    {
        TelemetryClient?.ReportInstallationComplete(job, jobResult);
        PredictiveAnalyticsClient?.ReportInstallationComplete(job, jobResult);
    }

    public static void ReportCultureChange(this CultureInfo culture)
    {
        // A null culture is reported as "Auto".
        TelemetryClient?.ReportCultureChange(culture?.Name ?? "Auto");
    }

    public static void ReportFailedInstallation(int exitCode, string installationLogContent)
    {
        TelemetryClient?.ReportFailedInstallation(exitCode, installationLogContent);
    }

    public static void ReportUserAuthentication(string userEmail)
    {
        TelemetryClient?.ReportUserAuthentication(userEmail);
    }

    public static void ReportLicenses(string userEmail, IEnumerable<Feature> features)
    {
        TelemetryClient?.ReportLicenses(userEmail, features);
        PredictiveAnalyticsClient?.ReportLicenses(userEmail, features);
    }

    #endregion
}
