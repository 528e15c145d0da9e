/*
 * Declares a factory that makes a FileProvider from one DataProviderMetadata entry.
 */
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Core.Resources.Constants;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataProvider
{
    public interface IFileProviderFactory
    {
        FileProvider CreateFileProvider(DataProviderMetadata provider);
    }
}
