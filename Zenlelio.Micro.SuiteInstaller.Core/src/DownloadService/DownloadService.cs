/*
 * Runs file downloads with at most four active at once. Waiting tasks sit in a FIFO queue and
 * running ones in a list, and one lock guards both. Tasks enter in one of two ways:
 * EnqueueDownload prepares them on the thread pool and returns at once, while DownloadFile awaits
 * both preparation and completion. Each task reports back through ReportTaskProgress and
 * ReportTaskCompleted, and a completion frees a slot and immediately starts the next queued task.
 * Every report also refreshes a per-task snapshot of bytes and elapsed time, from which the
 * aggregate throughput is recomputed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.DownloadService
{
    public class DownloadService : IDownloadService
    {
        /// <summary>
        /// Cap on the active list. StartPendingTasks stops taking tasks out of the queue once this
        /// many are running.
        /// </summary>
        private const int MaxDownloadCount = 4;
        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly List<IDownloadServiceTask> activeDownloads = [];
        private readonly Queue<IDownloadServiceTask> queuedDownloads = new();
        /// <summary>
        /// Holds the latest byte and time snapshot for each task id. Entries are overwritten on
        /// each report and never removed, so finished tasks keep counting toward throughput.
        /// </summary>
        private readonly Dictionary<Guid, DownloadSessionInfo> sessionInfos = [];
        /// <summary>
        /// Single lock for the three collections above. Monitor locks are reentrant, so methods
        /// already holding it can call StartPendingTasks and UpdateSessionInfo, which lock again.
        /// </summary>
        private readonly object syncRoot = new();

        public event EventHandler<IDownloadServiceTask> TaskProgress;
        public event EventHandler<IDownloadServiceTask> TaskAdded;
        public event EventHandler<IDownloadServiceTask> TaskCompleted;

        /// <summary>
        /// This returns a snapshot of both collections taken under the lock.
        /// </summary>
        public IEnumerable<IDownloadServiceTask> Tasks
        {
            get
            {
                lock (syncRoot)
                {
                    // Queued tasks come first, then active ones. The copy lets callers enumerate
                    // while downloads change the live collections.
                    return queuedDownloads.Concat(activeDownloads).ToList();
                }
            }
        }

        /// <summary>
        /// Bytes per second over all recorded tasks, or null until some task has a positive elapsed
        /// time.
        /// </summary>
        public double? SessionThroughput { get; private set; }

        public long GetTotalDownloadSize()
        {
            lock (syncRoot)
            {
                // Counts remaining bytes rather than total size: a task of 100 bytes with 30
                // already done adds 70. Finished tasks add nothing, because they have left the
                // active list.
                long allQueuedBytes = queuedDownloads.Sum(d => d.TotalSize - d.TotalDone);
                long allActiveBytes = activeDownloads.Sum(d => d.TotalSize - d.TotalDone);
                return allQueuedBytes + allActiveBytes;
            }
        }


        /// <summary>
        /// Adds given file to the download queue
        /// </summary>
        /// <param name="sourceUri">The URL to the file</param>
        /// <param name="md5Hash">md5 Hash of the file (hex_digest)</param>
        /// <returns>TaskId</returns>
        public Guid EnqueueDownload(Uri sourceUri, string filename, long fileSize, string md5Hash, string purpose)
        {
            TelemetryHelper.ReportDownloadEnqueued(sourceUri, purpose, fileSize);

            DownloadServiceTask task = new(this, sourceUri, fileSize, md5Hash, filename);
            // Returns before the task is prepared or queued. If preparation throws,
            // PrepareDownload only logs it, and the returned id never shows up in Tasks.
            _ = Task.Run(() => PrepareDownload(task));
            return task.Id;
        }

        /// <summary>
        /// Tasks call this method to report progress or completions.
        /// </summary>
        /// <param name="task"></param>
        public void ReportTaskProgress(IDownloadServiceTask task)
        {
            UpdateSessionInfo(task);
            // This event is raised outside the lock and on the reporting task's thread, unlike
            // TaskCompleted.
            TaskProgress?.Invoke(this, task);
        }

        public void ReportTaskCompleted(IDownloadServiceTask task)
        {
            lock (syncRoot)
            {
                UpdateSessionInfo(task);
                _ = activeDownloads.Remove(task);
                // Handlers run while the lock is held, so other threads that need the queues wait
                // until the handlers return.
                TaskCompleted?.Invoke(this, task);
                // Fills the slot freed by the removal above.
                StartPendingTasks();
            }
        }

        public void Shutdown()
        {
            foreach (IDownloadServiceTask task in activeDownloads)
            {
                task.Suspend();
            }
        }

        /// <summary>
        /// Adds given file to the download queue and waits for its end.
        /// Limits the amount of simultaneous downloads to 4.
        /// </summary>
        /// <param name="sourceUri">The URL to the file</param>
        /// <param name="md5Hash">md5 Hash of the file (hex_digest)</param>
        /// <returns>The download task</returns>
        public async Task<IDownloadServiceTask> DownloadFile(Uri sourceUri, string filename, long fileSize, string md5Hash)
        {
            DownloadServiceTask task = new(this, sourceUri, fileSize, md5Hash, filename);
            await task.PrepareTaskAsync();

            // Unlike PrepareDownload, this path does not raise TaskAdded.
            lock (syncRoot)
            {
                queuedDownloads.Enqueue(task);
            }
            StartPendingTasks();
            logger.Info($"Download started: {sourceUri}");
            await task.Completed.WaitAsync();
            return task;
        }

        private async Task PrepareDownload(DownloadServiceTask task)
        {
            try
            {
                await task.PrepareTaskAsync();
                lock (syncRoot)
                {
                    // Enqueue, event and start happen under one lock, so TaskAdded handlers see
                    // the task still queued. It may then be started right after, on this same
                    // thread.
                    queuedDownloads.Enqueue(task);
                    TaskAdded?.Invoke(this, task);
                    logger.Info($"Download queued: {task.SourceUri}");
                    StartPendingTasks();
                }
            }
            catch (Exception e)
            {
                logger.Error("Exception in EnqueueDownload", e);
            }
        }

        private void StartPendingTasks()
        {
            lock (syncRoot)
            {
                // Moves tasks in FIFO order until four are active or the queue is empty. Start is
                // called while the lock is held.
                while (activeDownloads.Count < MaxDownloadCount && queuedDownloads.TryDequeue(out IDownloadServiceTask task))
                {
                    activeDownloads.Add(task);
                    task.Start();
                }
            }
        }

        private void UpdateSessionInfo(IDownloadServiceTask task)
        {
            lock (syncRoot)
            {
                // A null StartTime makes this lifted comparison false, so a task that has not
                // started records no snapshot.
                if (task.StartTime < DateTime.Now)
                {
                    sessionInfos[task.Id] = new DownloadSessionInfo(task);
                    CalculateSessionThroughput();
                }
            }
        }

        private void CalculateSessionThroughput()
        {
            TimeSpan allElapsedTime = TimeSpan.Zero;
            long allBytes = 0;
            foreach (DownloadSessionInfo info in sessionInfos.Values)
            {
                // Sums each task's own elapsed time rather than wall-clock time. For example, 1000
                // bytes in 10 s plus 3000 bytes in 10 s gives 4000 / 20 = 200 bytes per second.
                allElapsedTime += info.ElapsedTime;
                allBytes += info.ByteCount;
            }

            SessionThroughput = allElapsedTime.TotalSeconds > 0
                ? allBytes / allElapsedTime.TotalSeconds
                : null;
        }

        /// <summary>
        /// Snapshot of one task's progress in the current session, taken when the task reports.
        /// </summary>
        private class DownloadSessionInfo
        {
            private readonly Guid sessionId;

            public DownloadSessionInfo(IDownloadServiceTask task)
            {
                sessionId = task.Id;
                // Counts only bytes fetched since this session began, so data present before a
                // resume does not inflate throughput.
                ByteCount = task.TotalDone - task.SessionStartSize;
                ElapsedTime = task.StartTime.HasValue
                    ? DateTime.Now - task.StartTime.Value
                    : TimeSpan.Zero;
            }

            public long ByteCount { get; }
            public TimeSpan ElapsedTime { get; }

            /// <summary>
            /// Equality and hash depend only on the task id; the byte count and time take no part.
            /// </summary>
            public override int GetHashCode()
            {
                return HashCode.Combine(sessionId);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                return obj is DownloadSessionInfo other
                       && sessionId.Equals(other.sessionId);
            }
        }
    }
}
