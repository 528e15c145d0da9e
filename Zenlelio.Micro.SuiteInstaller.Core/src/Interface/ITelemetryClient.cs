/*
 * Declares telemetry reports: a generic message by event type, and typed reports for start,
 * exceptions, completed installations, self-updates, culture changes, downloads, failed
 * installations, authentication and licenses. Several methods repeat IPredictiveAnalyticsClient
 * signatures, though the start report is cased ReportMISADEXStart here and ReportMisadexStart
 * there.
 */
using System;
using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.Job;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface ITelemetryClient
    {
        void Message(string eventType, string message);

        void ReportMISADEXStart(string cultureName, string zenlelioId);

        void ReportException(Exception exception);

        /// <summary>
        /// Job.Job names the Job type inside the Job namespace; inside the enclosing Core
        /// namespace, a bare Job resolves to that namespace, not to the type.
        /// </summary>
        void ReportInstallationComplete(Job.Job job, JobResult jobResult);

        void ReportSelfUpdate(Version installedVersion, Version requiredVersion);

        void ReportSelfUpdatePostponed(Version installedVersion, Version requiredVersion);

        void ReportCultureChange(string cultureName);

        void ReportDownload(Uri sourceUri, string purpose);

        void ReportStartDownload(Uri sourceUri);

        /// <summary>
        /// Takes the exit code together with the whole installation log as one string.
        /// </summary>
        void ReportFailedInstallation(int exitCode, string installationLogContent);

        void ReportUserAuthentication(string zenlelioId);

        void ReportLicenses(string zenlelioId, IEnumerable<Feature> features);
    }
}
