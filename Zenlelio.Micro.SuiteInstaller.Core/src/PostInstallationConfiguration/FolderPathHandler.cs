/*
 * Opens an existing post-installation configuration folder through the injected IProcess, and logs
 * and raises InvalidOperationException when the folder is missing. Unlike files, folders get no
 * lock check, so OpenPath returns true whenever the directory exists.
 */
using System;
using System.IO.Abstractions;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;

namespace Zenlelio.Micro.SuiteInstaller.Core.PostInstallationConfiguration
{
    public class FolderPathHandler : PathHandler
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly IFileSystem fileSystem;
        private readonly IProcess process;

        public FolderPathHandler(IFileSystem fileSystem, IProcess process, string folderPath)
        {
            this.fileSystem = fileSystem;
            this.process = process;
            ConfigurationPath = folderPath;
        }

        public override bool OpenPath()
        {
            if (DoesPathExist())
            {
                process.Start(ConfigurationPath);
                return true;
            }

            logger.Error($"Post installation configuration folder path is not valid: {ConfigurationPath}");
            throw new InvalidOperationException($"{StringResources.ConfigurationPathIsNotValid} : {ConfigurationPath}");
        }

        /// <summary>
        /// Existence is read through the injected IFileSystem rather than System.IO directly, so
        /// the check follows whatever file system was passed in.
        /// </summary>
        public override bool DoesPathExist()
            => fileSystem.Directory.Exists(ConfigurationPath);
    }
}
