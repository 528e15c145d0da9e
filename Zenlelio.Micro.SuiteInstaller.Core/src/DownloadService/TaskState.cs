/*
 * Names three download task states; Queued comes first, so it is the default value.
 */
using Zenlelio.Micro.SuiteInstaller.Base.Enums;

namespace Zenlelio.Micro.SuiteInstaller.Core.DownloadService
{
    public enum TaskState
    {
        Queued,
        Active,
        Completed
    }
}
