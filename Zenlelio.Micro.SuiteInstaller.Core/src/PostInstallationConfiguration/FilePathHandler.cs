/*
 * Opens a post-installation configuration file with its associated program. If the file is held
 * open, it brings the program that has it open to the front instead. OpenPath first checks
 * existence through the injected IFileSystem, then tests for a lock by opening the file with no
 * sharing. A locked file leads to FocusProcess, which looks up processes through the injected
 * IProcess and calls native window functions. A missing file is logged and raised as
 * InvalidOperationException, while a locked file whose program cannot be focused is logged and
 * returns false.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Runtime.InteropServices;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.SuiteInstaller.Core.PostInstallationConfiguration
{
    public class FilePathHandler : PathHandler
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        public const int SWRESTORE = 9;

        private readonly IFileSystem fileSystem;
        private readonly IProcess process;

        public FilePathHandler(IFileSystem fileSystem, IProcess process, string path)
        {
            this.fileSystem = fileSystem;
            this.process = process;
            ConfigurationPath = path;
        }

        public override bool OpenPath()
        {
            if (DoesPathExist())
            {
                if (IsFileLocked())
                {
                    // The process is searched by the file's name without its extension: for
                    // "settings.txt", FocusProcess looks for processes named "settings".
                    var fileName = fileSystem.Path.GetFileNameWithoutExtension(ConfigurationPath);
                    if (FocusProcess(fileName))
                    {
                        return true;
                    }

                    logger.Error($"Post installation configuration file path is already opened: {ConfigurationPath}");
                    return false;
                }

                // used for txt, log
                process.Start(ConfigurationPath);
                return true;
            }

            logger.Error($"Post installation configuration file path is not valid: {ConfigurationPath}");
            throw new InvalidOperationException($"{StringResources.ConfigurationPathIsNotValid} : {ConfigurationPath}");
        }

        public override bool DoesPathExist()
            => fileSystem.File.Exists(ConfigurationPath);

        private bool FocusProcess(string processName)
        {
            try
            {
                var processes = process.GetProcessesByName(processName);

                if (processes.Length > 0)
                {
                    // Only the first matching process is used; any exception in the lookup or the
                    // native calls yields false.
                    IntPtr windowHandle = IntPtr.Zero;
                    windowHandle = processes[0].MainWindowHandle;

                    NativeMethods.ShowWindowAsync(new HandleRef(null, windowHandle), SWRESTORE);
                    return NativeMethods.SetForegroundWindow(processes[0].MainWindowHandle);
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        private bool IsFileLocked()
        {
            try
            {
                // Opening with FileShare.None fails with IOException while another handle holds
                // the file, which is read here as locked; the stream exists only for this test and
                // is closed at once.
                using (Stream stream = fileSystem.FileStream.New(ConfigurationPath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                return true;
            }

            return false;
        }
    }
}
