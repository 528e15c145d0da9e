/*
 * Creates file loaders for data providers: each call builds a new FileLoader that shares the
 * injected file system and takes the primary and secondary URLs from the given provider metadata.
 */
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface;

public class FileLoaderFactory : IFileLoaderFactory
{
    private readonly IFileSystemEx fileSystem;

    public FileLoaderFactory(IFileSystemEx fileSystem)
    {
        this.fileSystem = fileSystem;
    }

    public IFileLoader CreateFileLoader(DataProviderMetadata providerMetadata)
    {
        return new Core.DataProvider.FileLoader(this.fileSystem, providerMetadata.Url, providerMetadata.SecondaryUrl);
    }
}
