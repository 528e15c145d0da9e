/*
 * Event payload pairing the task that reported progress with its ProgressInfo snapshot, published
 * by TaskBase's ReportProgress overloads.
 */
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

public class TaskProgressInfo
{
    public TaskProgressInfo(ITask task, ProgressInfo progressInfo)
    {
        Task = task;
        ProgressInfo = progressInfo;
    }

    public ITask Task { get; }

    public ProgressInfo ProgressInfo { get; }
}
