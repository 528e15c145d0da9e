/*
 * Snapshot of a task's progress that formats itself for display. The byte constructor derives
 * Progress as done over total; the fraction constructor takes a ready value and marks the size
 * unknown with -1. Description fills the task's format string with the object name, readable
 * sizes, the fraction and a remaining-time text. That text is estimated from bytes moved since the
 * session start over the elapsed time.
 */
using System;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

public class ProgressInfo
{
    private static readonly ILog logger = LoggerFactory.GetLogger();
    private readonly TimeSpan elapsed;
    private readonly string? objectName;
    private readonly long sessionStartSize;
    private readonly long totalDone;
    private readonly string taskDescription;
    private double progress;

    public ProgressInfo(string? taskDescription, string? objectName, long totalDone, long totalSize, TimeSpan elapsed, long sessionStartSize)
    {
        this.taskDescription = taskDescription;
        this.objectName = objectName;
        this.totalDone = Math.Max(totalDone, 0);
        TotalSize = totalSize;
        this.elapsed = elapsed;
        this.sessionStartSize = sessionStartSize;
        // Clamped by the setter: 50 of 200 gives 0.25, 300 of 200 gives 1.0, and a size of 0 or
        // less counts as complete.
        Progress = TotalSize <= 0 ? 1.0 : this.totalDone * 1.0 / TotalSize;
    }

    public ProgressInfo(string? taskDescription, string objectName, double progress, TimeSpan elapsed)
    {
        this.taskDescription = taskDescription;
        this.objectName = objectName;
        // Size -1 makes RemainingTime return zero; totalDone is the truncated fraction, so 0.45
        // stores 0.
        TotalSize = -1;
        totalDone = (long)Math.Max(progress, 0);
        this.elapsed = elapsed;
        sessionStartSize = 0;
        Progress = progress;
    }

    public double Progress
    {
        get => progress;

        internal set => progress = Math.Min(Math.Max(0, value), 1);
    }

    public string Description
    {
        get
        {
            // RemainingTime runs here, before Progress is read below, and may replace it; format
            // arguments are {0} object name, {1} and {2} sizes, {3} fraction, {4} this text.
            var remainingTime = string.Format(StringResources.RemainingTime, RemainingTimeString);
            return string.Format(taskDescription!, objectName, totalDone.Readable(), TotalSize.Readable(), Progress, remainingTime);
        }
    }

    public TimeSpan RemainingTime
    {
        get
        {
            var newBytes = totalDone - sessionStartSize;
            var remainingBytes = TotalSize - totalDone;

            if (remainingBytes <= 0)
            {
                return TimeSpan.Zero;
            }

            if (elapsed.Ticks > 0 && Progress > 0 && newBytes > 0)
            {
                // Session start 100, done 300, total 1300, 10 s elapsed: 200 new bytes at 20 B/s
                // with 1000 left gives 50 s, and Progress becomes 200/1300, about 0.15.
                var progress = newBytes * 1.0 / TotalSize;
                Progress = progress;
                var bytesPerSecond = newBytes / elapsed.TotalSeconds;
                var secondsRemaining = remainingBytes / bytesPerSecond;
                logger.Debug(
                    $"Speed/s: {((long)bytesPerSecond).Readable()}   Todo: {remainingBytes.Readable()}    Remaining: {secondsRemaining} s");
                return TimeSpan.FromSeconds(secondsRemaining);
            }

            return TimeSpan.MaxValue;
        }
    }

    public string RemainingTimeString
    {
        get
        {
            var remaining = RemainingTime;

            if (elapsed.TotalSeconds < 1 || remaining == TimeSpan.Zero || remaining == TimeSpan.MaxValue)
            {
                return string.Empty;
            }

            return remaining.ToReadableTime();
        }
    }

    public long TotalSize { get; }

    public override string ToString()
    {
        return Description;
    }
}
