/*
 * Abstract base whose subclasses set ConfigurationPath in their constructors and implement
 * OpenPath and DoesPathExist against it.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.PostInstallationConfiguration
{
    public abstract class PathHandler
    {
        public string ConfigurationPath { get; protected set; }
        public abstract bool OpenPath();
        public abstract bool DoesPathExist();
    }
}
