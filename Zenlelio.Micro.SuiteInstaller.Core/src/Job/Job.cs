/*
 * Base for installer jobs that run an ordered list of tasks one after another through the event
 * bus. A subclass constructor calls Initialize with its tasks, then a caller calls Invoke to start
 * the first task; each task's completion event advances to the next, and the job publishes a
 * JobCompletionEvent once the last task succeeds or as soon as one fails. Task progress is folded
 * into a job-wide value and published as JobProgressEvent, throttled to steps of more than one
 * percent. Subclasses can append tasks while running and react through the completion hooks.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Managers;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.Core.Job
{
    using System.Threading.Tasks;
    public abstract class Job
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();
        private readonly IEventBus eventBus;

        /// <summary>
        /// Index of the task currently running; only events from that task are handled, and
        /// ActiveTaskId yields Guid.Empty when the index is out of range.
        /// </summary>
        private int activeTaskIndex;
        private double lastReportedProgress;
        private ProgressAggregator progressAggregator;
        private List<ResultInfo> taskResults;
        private List<ITask> tasks;

        protected Job(string description, string downloadDirectory, PackageDataModel package)
        {
            this.eventBus = ServiceLocator.GetInstance<IEventBus>();
            this.TaskFactory = ServiceLocator.GetInstance<ITaskFactory>();
            this.UserSettings = ServiceLocator.GetInstance<IUserSettings>();
            this.FileSystem = ServiceLocator.GetInstance<IFileSystem>();
            this.Description = description;
            this.DownloadDirectory = downloadDirectory;
            this.Package = package;
        }

        public Guid Id { get; } = Guid.NewGuid();

        public string Description { get; }

        public string DownloadDirectory { get; }

        public PackageDataModel Package { get; }

        public TimeSpan Duration => TimeSpan.FromMilliseconds(this.tasks.Sum(t => t.Duration.TotalMilliseconds));

        protected ITaskFactory TaskFactory { get; }

        protected IUserSettings UserSettings { get; }

        protected IFileSystem FileSystem { get; }

        /// <summary>
        /// With no recorded results this is true, because TrueForAll on an empty list returns true.
        /// </summary>
        protected bool IsAllTaskSuccessful => this.taskResults.TrueForAll(t => t.Success);

        private Guid ActiveTaskId => this.activeTaskIndex > -1 && this.activeTaskIndex < this.tasks.Count
            ? this.tasks[this.activeTaskIndex].Id
            : Guid.Empty;

        public void Invoke()
        {
            // Requires Initialize to have run with at least one task, since it indexes the task
            // list directly.
            var enqueuedTask = this.tasks[this.activeTaskIndex];

            this.lastReportedProgress = 0;

            logger.Info($"{this}: Invoking first task ({enqueuedTask.Description})...");
            enqueuedTask.Invoke();
        }

        public override string ToString()
        {
            return this.Description;
        }

        public abstract Result CheckSuccessCriteria();

        /// <summary>
        /// Resolves the working directory: an empty value keeps the storage directory, a rooted
        /// path is used as is, and a relative one such as bin is joined under the storage
        /// directory.
        /// </summary>
        protected static string GetWorkingDirectory(string storageDirectory, string packageWorkingDirectory)
        {
            if (packageWorkingDirectory.IsNullOrEmpty())
            {
                return storageDirectory;
            }
            else if (packageWorkingDirectory.IsPathRooted())
            {
                return packageWorkingDirectory;
            }
            else
            {
                return storageDirectory.JoinPath(packageWorkingDirectory);
            }
        }

        protected void Initialize(IEnumerable<ITask> jobTasks)
        {
            this.activeTaskIndex = 0;
            this.tasks = jobTasks.ToList();
            this.progressAggregator = new ProgressAggregator(this.tasks.ToArray());
            this.taskResults = new List<ResultInfo>();
            // The filters compare against the active task's Id when each event arrives, so these
            // subscriptions follow the job as activeTaskIndex advances.
            this.GetEvent<TaskProgressEvent>().Subscribe(this.OnTaskProgress, e => e.Task.Id == this.ActiveTaskId);
            this.GetEvent<TaskCompletionEvent>().Subscribe(this.OnTaskCompletion, e => e.Task.Id == this.ActiveTaskId);
        }

        protected virtual void OnTaskCompleted(TaskResult result)
        {
        }

        protected virtual void OnJobCompleted(JobResult result)
        {
        }

        protected void EnqueueTask(ITask jobTask)
        {
            // The aggregator is rebuilt over the full list and the progress baseline is reset to
            // zero, so the next progress event is published.
            this.tasks.Add(jobTask);
            this.progressAggregator = new ProgressAggregator(this.tasks.ToArray());
            this.lastReportedProgress = 0;
        }

        private void OnTaskProgress(TaskProgressInfo info)
        {
            var jobProgress = this.progressAggregator.ReportProgress(this.activeTaskIndex, info.ProgressInfo.Progress);

            // Publish when progress rose by more than 0.01, when nothing has been reported yet, or
            // when the task reports completion; e.g. from 0.42 a value of 0.425 is skipped but
            // 0.431 is published.
            if (jobProgress - this.lastReportedProgress > 0.01 || this.lastReportedProgress == 0.0 || info.ProgressInfo.Progress >= 1.0)
            {
                this.GetEvent<JobProgressEvent>().Publish(new JobProgressInfo(this, jobProgress, info.ProgressInfo));
                this.lastReportedProgress = jobProgress;
            }
        }

        private void OnTaskCompletion(TaskResult result)
        {
            logger.Info($"{this}: TaskBase ({result.Task.Description}) reported completion (Result: {result.Result})!");
            // The subclass hook runs first, so tasks it enqueues are counted before the last-task
            // check below and the job continues into them.
            this.OnTaskCompleted(result);

            this.progressAggregator.ReportProgress(this.activeTaskIndex, 1);
            this.taskResults.Add(result.Result);

            if (result.Result.Success)
            {
                if (this.activeTaskIndex < this.tasks.Count - 1)
                {
                    var enqueuedTask = this.tasks[++this.activeTaskIndex];
                    logger.Info($"{this}: Invoking next task ({enqueuedTask.Description})...");
                    enqueuedTask.Invoke();
                }
                else
                {
                    var jobResult = new JobResult(this, this.taskResults);
                    logger.Info($"{this}: Job succeeded ({jobResult}).");
                    this.OnJobCompleted(jobResult);
                    this.GetEvent<JobCompletionEvent>().Publish(jobResult);
                }
            }
            else
            {
                // A failed task ends the job at once; later tasks are never invoked.
                var jobResult = new JobResult(this, this.taskResults);
                logger.Error($"{this}: Job failed ({jobResult}).");
                this.OnJobCompleted(jobResult);
                this.GetEvent<JobCompletionEvent>().Publish(jobResult);
            }
        }

        private TEventType GetEvent<TEventType>()
            where TEventType : EventBase, new()
        {
            return this.eventBus.GetEvent<TEventType>();
        }
    }
}
