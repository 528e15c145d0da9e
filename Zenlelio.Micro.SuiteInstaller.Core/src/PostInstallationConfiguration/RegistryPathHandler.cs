/*
 * Resolves a configuration path that embeds a registry lookup, written as
 * $Reg{HIVE\key\...\valueName}, by replacing that token with the value read from the registry. The
 * result is then handed to a file or folder handler. All parsing and registry reads happen in the
 * constructor: ParseRegistryIdentifier extracts the token, ParseRegistryKeyValue splits it into
 * hive, key path and value name, and CreateRegistryCheckers builds one checker per registry view.
 * The first non-empty value replaces the token, and any failure along this chain raises
 * InvalidOperationException from the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DotNetWindowsRegistry;
using Microsoft.Win32;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.PostInstallationConfiguration
{
    public class RegistryPathHandler : PathHandler
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly IRegistry registry;
        private readonly IPathHandlerFactory pathHandlerFactory;
        private readonly List<RegistryChecker> registryCheckers;
        private string registryPath;
        private string registryValueName;
        private string registryIdentifier;
        private RegistryHive registryHive;

        public RegistryPathHandler(IRegistry registry, IPathHandlerFactory pathHandlerFactory, string path)
        {
            this.registry = registry;
            this.pathHandlerFactory = pathHandlerFactory;
            registryCheckers = new List<RegistryChecker>();
            // Example: "$Reg{HKEY_LOCAL_MACHINE\SOFTWARE\Foo\InstallDir}\app.config", with
            // InstallDir set to "C:\Foo", becomes "C:\Foo\app.config".
            ConfigurationPath = ParseFullPath(path);
        }

        /// <summary>
        /// Each access asks the factory again, which expands environment variables and checks the
        /// file system anew. If the resolved path is neither a file nor a folder, OpenPath and
        /// DoesPathExist throw InvalidOperationException.
        /// </summary>
        public PathHandler FileSystemPathHandler
            => pathHandlerFactory.GetFileSystemPathHandler(ConfigurationPath);

        public override bool OpenPath()
            => FileSystemPathHandler.OpenPath();

        public override bool DoesPathExist()
            => FileSystemPathHandler.DoesPathExist();

        private string ParseFullPath(string fullPath)
        {
            // The && order matters: registryIdentifier must be set before it is split, and the
            // hive, key path and value name must be set before the checkers are built.
            if (ParseRegistryIdentifier(fullPath) && ParseRegistryKeyValue(registryIdentifier))
            {
                CreateRegistryCheckers();
                if (DoesRegistryValueExist())
                {
                    var registryChecker = GetRegistryValue();
                    // The whole token, including $Reg{ and }, is replaced, so any text before and
                    // after it stays in place.
                    return fullPath.Replace($"$Reg{{{registryIdentifier}}}", registryChecker.RegistryValue);
                }
            }

            logger.Error($"Post installation configuration registry path error: {fullPath}");
            throw new InvalidOperationException($"Registry path can not be parsed. {fullPath}");
        }

        private bool GetRegistryHive(string registryHiveAsString, out RegistryHive hive)
        {
            switch (registryHiveAsString)
            {
                case "HKEY_CLASSES_ROOT":
                    hive = RegistryHive.ClassesRoot;
                    return true;
                case "HKEY_CURRENT_USER":
                    hive = RegistryHive.CurrentUser;
                    return true;
                case "HKEY_LOCAL_MACHINE":
                    hive = RegistryHive.LocalMachine;
                    return true;
                case "HKEY_USERS":
                    hive = RegistryHive.Users;
                    return true;
                case "HKEY_PERFORMANCE_DATA":
                    hive = RegistryHive.PerformanceData;
                    return true;
                case "HKEY_CURRENT_CONFIG":
                    hive = RegistryHive.CurrentConfig;
                    return true;
                default:
                    // Unknown names return false, which makes ParseFullPath throw, so this
                    // LocalMachine value is never used. Matching is exact and case sensitive, so
                    // "HKLM" or "hkey_local_machine" is rejected.
                    hive = RegistryHive.LocalMachine;
                    return false;
            }
        }

        private bool ParseRegistryKeyValue(string fullRegistryPath)
        {
            try
            {
                var pathParts = fullRegistryPath.Split("\\");
                var hive = pathParts[0];
                // Example: "HKEY_LOCAL_MACHINE\SOFTWARE\Foo\InstallDir" splits into hive
                // HKEY_LOCAL_MACHINE, key path "SOFTWARE\Foo" and value name "InstallDir". With
                // fewer than three parts the key path is empty, which RegistryChecker rejects.
                var registryKeys = pathParts.Skip(1).SkipLast(1).ToArray();
                var lastKey = pathParts[^1];

                if (!GetRegistryHive(hive, out registryHive)) return false;
                registryPath = string.Join("\\", registryKeys);
                registryValueName = lastKey;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first valid registry checker (e.g. registry value not empty).
        /// </summary>
        private RegistryChecker GetRegistryValue() =>
            registryCheckers.FirstOrDefault(x => !string.IsNullOrEmpty(x.RegistryValue));

        /// <summary>
        /// Any() stops at the first successful check, so the 32-bit view is read only when the
        /// 64-bit lookup fails or yields an empty value.
        /// </summary>
        private bool DoesRegistryValueExist() => registryCheckers.Any(c => c.Check() && !string.IsNullOrEmpty(c.RegistryValue));

        private bool ParseRegistryIdentifier(string path)
        {
            // The greedy .+ runs to the last closing brace in the path, so any later '}' becomes
            // part of the identifier.
            const string pattern = @"\$Reg\{(.+)\}";

            var match = Regex.Match(path, pattern);
            if (match.Success)
            {
                registryIdentifier = match.Groups[1].Value;
                return true;
            }

            return false;
        }

        private void CreateRegistryCheckers()
        {
            // On a 64-bit OS the 64-bit view is added first, so it wins when both views hold a
            // non-empty value.
            if (Environment.Is64BitOperatingSystem)
            {
                var registryChecker64 = new RegistryChecker(registry.OpenBaseKey(registryHive, RegistryView.Registry64), registryPath, registryValueName);
                registryCheckers.Add(registryChecker64);
                var registryChecker32 = new RegistryChecker(registry.OpenBaseKey(registryHive, RegistryView.Registry32), registryPath, registryValueName);
                registryCheckers.Add(registryChecker32);
            }
            else
            {
                var registryChecker = new RegistryChecker(registry.OpenBaseKey(registryHive, RegistryView.Registry32), registryPath, registryValueName);
                registryCheckers.Add(registryChecker);
            }
        }
    }
}
