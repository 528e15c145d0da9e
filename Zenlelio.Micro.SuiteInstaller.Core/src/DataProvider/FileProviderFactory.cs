/*
 * Creates a new FileProvider for each metadata entry, passing in the shared localization manager
 * and loader factory so that each provider builds its own file loader.
 */
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataProvider;

public class FileProviderFactory : IFileProviderFactory
{
    private readonly IFileLoaderFactory fileLoaderFactory;
    private readonly ILocalizeManager localizeManager;

    public FileProviderFactory(ILocalizeManager localizeManager, IFileLoaderFactory fileLoaderFactory)
    {
        this.localizeManager = localizeManager;
        this.fileLoaderFactory = fileLoaderFactory;
    }

    public FileProvider CreateFileProvider(DataProviderMetadata provider) => new(provider, localizeManager, fileLoaderFactory);
}
