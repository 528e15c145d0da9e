/*
 * Declares a download queue. EnqueueDownload registers a source URI, target file, expected size,
 * MD5 hash and purpose, and returns a Guid. Tasks are exposed as IDownloadServiceTask, and each of
 * the three events passes the task itself as its argument. ReportTaskProgress and
 * ReportTaskCompleted are public, so code outside the service can report on a task.
 */
using System;
using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IDownloadService
    {
        event EventHandler<IDownloadServiceTask> TaskProgress;
        event EventHandler<IDownloadServiceTask> TaskAdded;
        event EventHandler<IDownloadServiceTask> TaskCompleted;

        IEnumerable<IDownloadServiceTask> Tasks { get; }

        double? SessionThroughput { get; }

        long GetTotalDownloadSize();

        Guid EnqueueDownload(Uri sourceUri, string targetFileName, long fileSize, string md5Hash, string purpose);

        void ReportTaskProgress(IDownloadServiceTask task);

        void ReportTaskCompleted(IDownloadServiceTask task);
    }
}
