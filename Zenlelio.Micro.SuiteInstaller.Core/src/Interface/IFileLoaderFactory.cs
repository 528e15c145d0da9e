/*
 * Creates an IFileLoader for one DataProviderMetadata entry, alongside IFileProviderFactory, which
 * creates a FileProvider from the same input.
 */
using System.Net.Cache;

using Aladdin.HASP;

using Zenlelio.Micro.SuiteInstaller.Base.Metadata;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IFileLoaderFactory
    {
        IFileLoader CreateFileLoader(DataProviderMetadata providerMetadata);
    }
}
