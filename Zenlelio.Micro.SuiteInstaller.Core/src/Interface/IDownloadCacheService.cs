/*
 * Manages the download cache: its size is computed asynchronously as a Task<long>, it can be
 * cleared, and old downloads are purged against a given ApplicationStateDataModel.
 */
using System.Threading.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IDownloadCacheService
    {
        Task<long> GetDownloadCacheSize();

        void ClearDownloadCache();

        void PurgeOldDownloads(ApplicationStateDataModel lastApplicationState);
    }
}
