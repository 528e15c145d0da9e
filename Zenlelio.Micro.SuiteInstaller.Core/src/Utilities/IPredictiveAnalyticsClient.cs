/*
 * Declares analytics reports for start, completed installation, self-update, download start and
 * finish, help use and licenses. ReportDownloadFinished takes a nullable duration and an optional
 * nullable size, so a report can leave out either.
 */
using System;
using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities
{
    public interface IPredictiveAnalyticsClient
    {
        void ReportMisadexStart(string cultureName, string zenlelioId);

        /// <summary>
        /// Job.Job and Job.JobResult are qualified because, inside the Core namespace, the bare
        /// name Job resolves to the Core.Job namespace.
        /// </summary>
        void ReportInstallationComplete(Job.Job job, Job.JobResult jobResult);

        void ReportSelfUpdate(Version installedVersion, Version requiredVersion);

        void ReportSelfUpdatePostponed(Version installedVersion, Version requiredVersion);

        void ReportStartDownload(Uri sourceUri);

        void ReportHelpInfo(string helpContextId, string helpInitiatedBy);

        void ReportDownloadFinished(Uri sourceUri, TimeSpan? duration, bool isSuccess, string purpose, long? size = null);

        void ReportLicenses(string zenlelioId, IEnumerable<Feature> features);
    }
}
