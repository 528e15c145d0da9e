/*
 * Describes one download: its identity and name, TaskState, result and status code, byte counters,
 * source and target, timing values and last exception, with Start, Suspend and Cancel as controls.
 */
using System;
using System.Threading;

using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Core.DownloadService;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IDownloadServiceTask
    {
        Guid Id { get; }
        TaskState TaskState { get; }
        DownloadResult DownloadResult { get; }
        int StatusCode { get; }
        long SessionStartSize { get; }
        long TotalDone { get; }
        /// <summary>
        /// A SemaphoreSlim rather than a flag, so callers can wait on it with Wait or with
        /// WaitAsync.
        /// </summary>
        SemaphoreSlim Completed { get; }

        string Name { get; }
        Uri SourceUri { get; }
        string TargetFile { get; }
        long TotalSize { get; }
        /// <summary>
        /// The timing values are nullable, so each one may be absent.
        /// </summary>
        TimeSpan? EstimatedDownloadTime { get; }
        DateTime? StartTime { get; }
        TimeSpan? Duration { get; }
        Exception LastException { get; }

        void Start();
        void Suspend();
        void Cancel();
    }
}
