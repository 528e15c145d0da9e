/*
 * Returns a PathHandler for a path: chosen from the path itself, or fixed to the file-system kind
 * or the registry kind. It also tests a path for a registry identifier.
 */
using Zenlelio.Micro.SuiteInstaller.Core.PostInstallationConfiguration;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IPathHandlerFactory
    {
        PathHandler GetPathHandler(string path);

        PathHandler GetFileSystemPathHandler(string path);

        PathHandler GetRegistryPathHandler(string path);

        bool HasRegistryPathIdentifier(string path);
    }
}
