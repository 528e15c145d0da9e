/*
 * Picks the PathHandler for a configuration path: paths carrying the registry identifier get a
 * RegistryPathHandler, and all others are classified as a file or a folder. The factory passes
 * itself to RegistryPathHandler, so the path read from the registry is classified by the same
 * file-system rules.
 */
using System;
using System.IO.Abstractions;
using DotNetWindowsRegistry;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.PostInstallationConfiguration
{
    public class PathHandlerFactory : IPathHandlerFactory
    {
        private readonly IRegistry registry;
        private readonly IFileSystem fileSystem;
        private readonly IProcess process;

        public PathHandlerFactory(IRegistry registry, IFileSystem fileSystem, IProcess process)
        {
            this.registry = registry;
            this.fileSystem = fileSystem;
            this.process = process;
        }

        public PathHandler GetPathHandler(string path)
        {
            if (HasRegistryPathIdentifier(path))
            {
                // No environment expansion happens here; the path resolved from the registry is
                // expanded later, when RegistryPathHandler calls GetFileSystemPathHandler.
                return new RegistryPathHandler(registry, this, path);
            }

            return GetFileSystemPathHandler(path);
        }

        public PathHandler GetRegistryPathHandler(string path)
        {
            if (HasRegistryPathIdentifier(path))
            {
                return new RegistryPathHandler(registry, this, path);
            }

            // Callers get null, not an exception, for a path without the registry identifier.
            return null;
        }

        public PathHandler GetFileSystemPathHandler(string path)
        {
            // Environment variables are expanded first, so "%TEMP%\setup.log" becomes the full
            // temp path, and the handler keeps the expanded form.
            var expandedPath = Environment.ExpandEnvironmentVariables(path);
            // Files are checked before directories; a path that is neither raises
            // InvalidOperationException rather than returning null.
            if (fileSystem.File.Exists(expandedPath))
            {
                return new FilePathHandler(fileSystem, process, expandedPath);
            }

            if (fileSystem.Directory.Exists(expandedPath))
            {
                return new FolderPathHandler(fileSystem, process, expandedPath);
            }

            throw new InvalidOperationException("Configuration path could not be classified. " + expandedPath);
        }

        public bool HasRegistryPathIdentifier(string path)
            => PathHelper.HasRegistryPathIdentifier(path);
    }
}
