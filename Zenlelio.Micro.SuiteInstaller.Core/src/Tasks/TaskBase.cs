/*
 * Base for installer tasks: each gets a new Guid, a description and a stopwatch, and reports to
 * the rest of the program only through events on the shared event bus. Invoke starts timing and
 * runs the subclass's Execute on the thread pool without waiting for it. ReportProgress publishes
 * TaskProgressEvent messages. ReportSuccess and ReportFailure stop the timer and publish a
 * TaskCompletionEvent carrying the ResultInfo.
 */
using System;
using System.Diagnostics;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

public abstract class TaskBase : ITask
{
    private readonly Stopwatch stopWatch;
    private readonly IEventBus eventBus;

    protected TaskBase(string description)
    {
        Id = Guid.NewGuid();
        Description = description;
        stopWatch = new Stopwatch();
        // The event bus is fetched once per task, at construction.
        eventBus = ServiceLocator.GetInstance<IEventBus>();
    }

    public abstract double Weight { get; }

    public Guid Id { get; }

    public string Description { get; }

    public TimeSpan Duration => stopWatch.Elapsed;

    public void Invoke()
    {
        ReportInvoke();
        // Invoke returns right away; completion is only learned from the TaskCompletionEvent.
        System.Threading.Tasks.Task.Run(Execute);
    }

    protected abstract void Execute();

    public override string ToString()
    {
        return Description;
    }

    protected void ReportInvoke()
    {
        stopWatch.Start();
    }

    protected void ReportProgress(string? description, string? objectName, double progress)
    {
        var progressInfo = new ProgressInfo(description, objectName, progress, Duration);
        GetEvent<TaskProgressEvent>().Publish(new TaskProgressInfo(this, progressInfo));
    }

    protected void ReportProgress(string? description, string? objectName, long totalDone, long totalSize)
    {
        // sessionStart equals totalDone here, so ProgressInfo sees no new bytes and gives no
        // remaining-time estimate.
        var progressInfo = new ProgressInfo(description, objectName, totalDone, totalSize, Duration, totalDone);
        GetEvent<TaskProgressEvent>().Publish(new TaskProgressInfo(this, progressInfo));
    }

    protected void ReportProgress(string description, string objectName, long totalDone, long totalSize, long sessionStart)
    {
        // Restarting when a session begins at totalDone makes Duration count from that point;
        // resuming at 500 bytes measures speed only over bytes after 500.
        if (sessionStart == totalDone)
        {
            stopWatch.Restart();
        }

        var progressInfo = new ProgressInfo(description, objectName, totalDone, totalSize, Duration, sessionStart);
        GetEvent<TaskProgressEvent>().Publish(new TaskProgressInfo(this, progressInfo));
    }

    protected void ReportSuccess(string info, bool causedRestart = false, object? result = null)
    {
        stopWatch.Stop();
        var resultInfo = ResultInfo.GetSuccessTaskResult(info, causedRestart, result);
        var taskResult = new TaskResult(this, resultInfo);
        GetEvent<TaskCompletionEvent>().Publish(taskResult);
    }

    protected void ReportFailure(string errorInfo, bool causedRestart = false)
    {
        stopWatch.Stop();
        var resultInfo = ResultInfo.GetFailedTaskResult(errorInfo, causedRestart);
        GetEvent<TaskCompletionEvent>().Publish(new TaskResult(this, resultInfo));
    }

    private TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
    {
        return eventBus.GetEvent<TEventType>();
    }
}
