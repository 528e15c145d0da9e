/*
 * Declares configuration checks: it opens a configuration from a path, asks whether a package is
 * configurable, and detects and reads registry path values.
 */
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IConfigurationService
    {
        bool OpenConfiguration(string path);

        bool IsPackageConfigurable(PackageDataModel package);

        bool HasRegistryPathIdentifier(string command);

        string GetValueInRegistryPath(string path);
    }
}
