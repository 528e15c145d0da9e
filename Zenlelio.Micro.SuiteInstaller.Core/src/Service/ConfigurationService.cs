/*
 * Handles post-installation configuration paths and decides whether a package can be configured.
 * Each path is turned into a handler by the injected factory, which then opens the path, checks it
 * exists, or supplies the configuration path behind a registry path identifier. A package counts
 * as configurable when it is installed and its configuration path exists. Outside expert mode, its
 * whole prerequisite graph must also be installed.
 */
using System;
using System.Linq;
using log4net;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.PostInstallationConfiguration;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;
using LoggerFactory = Zenlelio.Micro.SuiteInstaller.Core.LoggerFactory;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class ConfigurationService : IConfigurationService
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly IPathHandlerFactory pathHandlerFactory;

        public ConfigurationService(IPathHandlerFactory pathHandlerFactory)
        {
            this.pathHandlerFactory = pathHandlerFactory;
        }

        /// <summary>
        /// Resolved through the service locator on each access, so a change in the registered
        /// settings is seen by the next check.
        /// </summary>
        private IUserSettings UserSettings => ServiceLocator.GetInstance<IUserSettings>();

        public bool OpenConfiguration(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                logger.Error("Post installation configuration path is empty.");
                return false;
            }

            // The factory picks the handler from the path text, and the handler decides how the
            // path is opened.
            var pathHandler = pathHandlerFactory.GetPathHandler(path);
            return pathHandler.OpenPath();
        }

        /// <summary>
        ///     If there's any specific requirement and we can get the configuration path from the registry path and send it back.
        ///     If not, an empty string is returned.
        /// </summary>
        /// <param name="path">Registry path</param>
        public string GetValueInRegistryPath(string path)
        {
            // Returns an empty string in three cases: an empty path, a path without a registry
            // identifier, and a factory that yields no handler. An exception also gives an empty
            // string, but is logged first.
            if (string.IsNullOrEmpty(path))
            {
                logger.Error("Registry path is empty.");
                return string.Empty;
            }

            if (pathHandlerFactory.HasRegistryPathIdentifier(path))
            {
                try
                {
                    var pathHandler = pathHandlerFactory.GetRegistryPathHandler(path);
                    if (pathHandler != null) return pathHandler.ConfigurationPath;
                }
                catch (Exception e)
                {
                    // The exception message is appended directly after the path, with no
                    // separator.
                    logger.Error("Exception occurred when resolving registry path: " + path + e.Message);
                }
            }

            return string.Empty;
        }

        /// <summary>
        ///     Check if the used command has a registry path that can be used to determine the configuration.
        /// </summary>
        /// <param name="command">The command to be checked</param>
        public bool HasRegistryPathIdentifier(string command)
        {
            // Empty input is answered here without asking the factory.
            if (string.IsNullOrEmpty(command))
            {
                return false;
            }

            return pathHandlerFactory.HasRegistryPathIdentifier(command);
        }

        public bool IsPackageConfigurable(PackageDataModel package)
        {
            // The path existence check runs only for installed packages, because && stops at the
            // first false.
            if (package.IsInstalled && IsPathExist(package.PostInstallationConfigurationPath))
            {
                // Expert mode skips the prerequisite check entirely.
                if (UserSettings.ExpertMode)
                {
                    return true;
                }

                return CheckAllPrerequisitesInstalled(package);
            }

            return false;
        }

        private bool CheckAllPrerequisitesInstalled(PackageDataModel package)
        {
            // The prerequisites count as all installed when the graph filtered to installed
            // packages has as many entries as the unfiltered graph. For example, 3 of 3 passes,
            // while 2 of 3 fails.
            var installedGraph = package.GetPrerequisiteGraph(p => p.IsInstalled);

            var fullGraph = package.GetPrerequisiteGraph(p => true);

            return installedGraph.Count() == fullGraph.Count();
        }

        private bool IsPathExist(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            // Any exception from building the handler or probing the path is reported as a missing
            // path.
            try
            {
                var pathHandler = pathHandlerFactory.GetPathHandler(path);
                return pathHandler.DoesPathExist();
            }
            catch
            {
                return false;
            }
        }
    }
}
