/*
 * Splits a command line stored at a registry path into an executable, its arguments and its
 * working directory. The stored value is fetched through the configuration service. It is split on
 * whitespace outside double quotes, and the shortest leading run of pieces whose file name has an
 * extension is taken as the executable. The executable must then exist in the injected file
 * system. Every failure is logged and reported as false rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Text;
using log4net;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using ILog = Zenlelio.Micro.SuiteInstaller.Core.ILog;
using LoggerFactory = Zenlelio.Micro.SuiteInstaller.Core.LoggerFactory;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class CommandLineResolverService : ICommandLineResolverService
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();
        private readonly IConfigurationService configurationService;
        private readonly IFileSystemEx fileService;

        public CommandLineResolverService(IConfigurationService configurationService,
            IFileSystemEx fileService)
        {
            this.configurationService = configurationService;
            this.fileService = fileService;
        }

        /// <summary>
        ///     Try resolving the command from the registry path
        /// </summary>
        public bool TryResolveCommandLine(string path, out string command, out string commandLineParameters, out string workingDirectory)
        {
            // All outputs start empty, so callers never see null even when resolution fails early.
            command = string.Empty;
            commandLineParameters = string.Empty;
            workingDirectory = string.Empty;

            try
            {
                // An unknown or unresolvable path comes back as an empty string, which
                // TryParseCommand rejects before any file system access.
                var uninstallString = configurationService.GetValueInRegistryPath(path);

                // Parse command and parameters
                if (!TryParseCommand(uninstallString, out var uninstallPath, out var parameters))
                {
                    logger.Error("Failed to parse command: " + uninstallString);
                    return false;
                }

                // The existence test and the working directory both use this converted path rather
                // than the raw text.
                command = uninstallPath.ExpandEnvironmentVariables();

                // Check the command validity
                if (!fileService.File.Exists(command))
                {
                    // On this failure the command output keeps the converted path, although the
                    // method returns false.
                    logger.Error("Uninstallation file does not exist: " + command);
                    return false;
                }

                // Assign the working directory
                workingDirectory = fileService.Path.GetDirectoryName(command) ?? string.Empty;

                // Parameters are converted the same way as the command but are not checked
                // further.
                commandLineParameters = parameters.ExpandEnvironmentVariables();

                logger.Info($"Command: {command}");
                logger.Info($"Additional parameters: {commandLineParameters}");
                logger.Info($"Working directory: {workingDirectory}");

                return true;
            }
            catch (Exception e)
            {
                // Outputs assigned before the exception keep their values.
                logger.Error("Error occurred when resolving command from registry path.", e);
                return false;
            }
        }

        private bool TryParseCommand(string input, out string command, out string commandLineParameters)
        {
            command = string.Empty;
            commandLineParameters = string.Empty;

            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            var segments = SplitByWhitespaceRespectingQuotes(input);

            for (var i = 1; i <= segments.Count; i++)
            {
                // Joining with a single space collapses runs of whitespace that were outside
                // quotes, for example two spaces become one.
                var candidate = string.Join(" ", segments.GetRange(0, i)).Trim('"');

                if (HasValidExtension(candidate))
                {
                    command = candidate;
                    // When the command uses every piece, GetRange with count 0 yields an empty
                    // parameter string.
                    commandLineParameters = string.Join(" ", segments.GetRange(i, segments.Count - i)).Trim();

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the final name part is tested, so dots in directory names do not count as an
        /// extension.
        /// </summary>
        private bool HasValidExtension(string path)
        {
            try
            {
                var filename = fileService.Path.GetFileName(path);

                return !string.IsNullOrEmpty(filename) && fileService.Path.HasExtension(filename);
            }
            catch
            {
                // A path the file system rejects is treated as not a command candidate, and the
                // search moves on to a longer group.
                return false;
            }
        }

        /// <summary>
        /// Quote characters are dropped and only toggle whether whitespace splits, so "C:\a
        /// b\x.exe" /S gives the pieces C:\a b\x.exe and /S.
        /// </summary>
        private List<string> SplitByWhitespaceRespectingQuotes(string input)
        {
            var result = new List<string>();
            var currentWord = new StringBuilder();
            var inQuotes = false;
            foreach (var c in input)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    continue;
                }

                if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    // Skipping empty words means leading, trailing or repeated whitespace, and an
                    // empty pair of quotes, produce no piece.
                    if (currentWord.Length > 0)
                    {
                        result.Add(currentWord.ToString());
                        currentWord.Clear();
                    }
                }
                else
                {
                    currentWord.Append(c);
                }
            }

            // The last word has no trailing whitespace to flush it, so it is added here.
            if (currentWord.Length > 0)
            {
                result.Add(currentWord.ToString());
            }

            return result;
        }
    }
}
