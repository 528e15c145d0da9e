/*
 * Loads content asynchronously as a string and exposes LastStatus as a DataProviderStatus.
 */
using System.Threading.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IFileLoader
    {
        DataProviderStatus LastStatus { get; }

        Task<string> LoadAsync();
    }
}
