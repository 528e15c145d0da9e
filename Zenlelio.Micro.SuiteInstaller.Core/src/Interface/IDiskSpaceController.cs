/*
 * Reports a download directory and the required disk space as a long.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IDiskSpaceController
    {
        string DownloadDirectory { get; }

        long GetRequiredDiskSpace();
    }
}
