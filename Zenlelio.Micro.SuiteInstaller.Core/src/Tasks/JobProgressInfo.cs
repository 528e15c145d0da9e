/*
 * Immutable record pairing a job with a numeric progress value and the detailed ProgressInfo it
 * was reported with.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

public class JobProgressInfo
{
    public JobProgressInfo(Job.Job job, double progress, ProgressInfo progressInfo)
    {
        Job = job;
        Progress = progress;
        ProgressInfo = progressInfo;
    }

    public Job.Job Job { get; }

    public double Progress { get; }

    public ProgressInfo ProgressInfo { get; }
}
