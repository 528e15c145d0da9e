/*
 * Runs a one-shot setup. It finds the installer package in a subfolder of the working directory's
 * Downloads folder and reads the package's UpgradeCode and ProductVersion. If a product with that
 * UpgradeCode is installed in a newer version, it offers to remove that product with msiexec. On a
 * zero result, or after a cancelled removal (1602), it writes a user settings file that points at
 * an offline package database. It then installs the package with msiexec, copies a configuration
 * file into the program folder and launches the installed tool. WriteUserSettings,
 * CopyConfigurationFile and both msiexec launches catch their own exceptions and report them on
 * the console or in a log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zenlelio.Micro.Setup.WindowsInstaller;

namespace Zenlelio.Micro.Setup
{
    public class SetupExecutor
    {
        public void Run()
        {
            // This is the process's working directory, not the folder of the executable, so
            // Downloads and Configuration are resolved relative to wherever the setup is started
            // from.
            var ownExecutionPath = Directory.GetCurrentDirectory();
            var downloadPath = ownExecutionPath + @"\Downloads";
            
            // The folder is created if it is absent, so FindInstaller's enumeration does not fail
            // on a missing folder. An existing folder is left untouched.
            Directory.CreateDirectory(downloadPath);

            var msiPath = FindInstaller(downloadPath);

            // FindInstaller returns string.Empty when no file matches, so this guard ends the run
            // before anything is uninstalled or installed.
            if (string.IsNullOrEmpty(msiPath))
            {
                Console.WriteLine("ERROR: MISADEX installation file not found in '" + downloadPath + "' folder.");
                return;
            }

            // The result is 0 when nothing was removed: no upgrade code, product not installed, a
            // version missing, the installed version not newer, the user answered No, or the
            // uninstall launch threw. Otherwise it is msiexec's exit code.
            var exitCode = CheckForMsiUninstall(msiPath);

            switch (exitCode)
            {
                // success case
                case 0:
                    // Settings are written before the install, so the file exists when the
                    // installed tool is started at the end of this case.
                    WriteUserSettings();
                    
                    exitCode = StartMsiInstall(msiPath);
                    
                    // -1 only comes from StartMsiInstall's own empty-path or launch-exception
                    // paths. Any msiexec exit code, including a failure, still leads to the
                    // configuration copy.
                    if (exitCode != -1)
                    {
                        CopyConfigurationFile(ownExecutionPath);
                    }
                    // Error handling
                    if (exitCode == 1603)
                    {
                        // An install exit code of 1603 is reported with this message, and the run
                        // still goes on to launch the tool.
                        Console.WriteLine("ZENLELIO Microscopy Installer is already installed.");
                    }

                    // In both cases try to start MISADEX
                    StartMISADEX();

                    break;

                // error cases
                case 1602:
                    Console.WriteLine($"Uninstallation of ZENLELIO Microscopy Installer has been canceled. ExitCode={exitCode}");
                    // A cancelled uninstall is treated like success. Settings are written, the
                    // package is installed and the tool is launched with the older product still
                    // present.
                    goto case 0;

                // An uninstall exit code of 1603 ends the run here, so nothing is installed or
                // launched.
                case 1603:
                    Console.WriteLine($"WARNING: There was a problem during uninstallation of ZENLELIO Microscopy Installer. ExitCode={exitCode}");
                    break;

                // Every other nonzero code, including -1 from an empty path, also ends the run
                // without installing.
                default:
                    Console.WriteLine($"WARNING: Could not successfully uninstall ZENLELIO Microscopy Installer. ExitCode={exitCode}");
                    break;

            }
        }

        private void CopyConfigurationFile(string ownExecutionPath)
        {
            var configurationFileName = "zmiconfig.json";
            // The source is Configuration\zmiconfig.json under the working directory.
            string configurationSource = Path.Combine(ownExecutionPath + @"\Configuration", configurationFileName);
            var configurationTargetFolder = 
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Selmenex Zenlelio\MicroscopyInstaller");
            var configurationTargetPath = Path.Combine(configurationTargetFolder, configurationFileName);

            try
            {
                // A missing source file ends the method without any console output.
                if (!File.Exists(configurationSource))
                {
                    return;
                }
                
                // The target folder normally exists only after the install has created it. If it
                // is absent, nothing is copied and nothing is printed. An existing file at the
                // target is overwritten.
                if (Directory.Exists(configurationTargetFolder))
                {
                    File.Copy(configurationSource, configurationTargetPath, true);

                    Console.WriteLine($"Config file is copied from {configurationSource} to {configurationTargetPath}");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("An error occurred while copying the config file.");
                Console.WriteLine(e.Message);

            }
        }

        private void WriteUserSettings()
        {
            // This placeholder appears in the error message when an exception is thrown before
            // filePath is assigned, e.g. by Path.Combine.
            string filePath = "not initialized";
            try
            {
                string baseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Selmenex Zenlelio\MicroscopyInstaller\UserSettings");
                filePath = Path.Combine(baseFolder, "ZenlelioMicroscopyInstaller.UserSettings.json");
                // offline mode makes the most sense for the installer setup scenario
                var dbPath = Path.Combine(Directory.GetCurrentDirectory(), "OfflinePackageDatabase.upd");
                // The folder is created if needed, so WriteAllText below does not fail on a
                // missing directory. The database path itself is not checked for existence.
                Directory.CreateDirectory(baseFolder);

                // Settings template whose only variable part is the **filepath** token in the
                // provider Url.
                const string fileContents =
                    "{\r\n" +
                    "    \"LastUsedProvider\": \"OfflineMedium\",\r\n" +
                    "    \"LastUsedCulture\": null,\r\n" +
                    "    \"OfflineModeFolder\": null,\r\n" +
                    "    \"AuthenticationToken\": null,\r\n" +
                    "    \"ShowPrerequisitePackages\": false,\r\n" +
                    "    \"ShowDeprecatedPackages\": false,\r\n" +
                    "    \"ConfiguredProviders\": [\r\n" +
                    "    {\r\n" +
                    "        \"Description\": \"OfflineMedium\",\r\n" +
                    "        \"Type\": 1,\r\n" +
                    "        \"Url\": \"**filepath**\",\r\n" +
                    "        \"SecondaryUrl\": null,\r\n" +
                    "        \"IsInBuild\": false\r\n" +
                    "    },\r\n" +
                    "    ]\r\n" +
                    "}";

                // Backslashes are doubled so the path forms a valid JSON string. For example,
                // C:\Setup\OfflinePackageDatabase.upd is written as
                // C:\\Setup\\OfflinePackageDatabase.upd. An existing settings file is replaced.
                File.WriteAllText(filePath, fileContents.Replace(@"**filepath**",dbPath.Replace(@"\", @"\\")));
            }
            catch(Exception ex)
            {
                Console.WriteLine(@"Exception occurred when writing user settings to file: " + filePath);
                Console.WriteLine(ex);
            }
        }

        private int CheckForMsiUninstall(string msiPath)
        {
            // -1 falls into Run's default branch, which prints a warning and stops.
            if (string.IsNullOrEmpty(msiPath))
            {
                Console.WriteLine(@"MISADEX installation file not found.");
                return -1;
            }

            var loggingTargetFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Selmenex Zenlelio\Logging");
            // The Logging folder is created up front so the msiexec /log path below points into an
            // existing directory.
            Directory.CreateDirectory(loggingTargetFolder);
            // The code is read from the package's Property table. It is null when the package has
            // no UpgradeCode row, which skips all uninstall handling and returns 0.
            string upgradeCode = MsiPackageHelper.GetUpgradeCode(msiPath);

            if (!string.IsNullOrEmpty(upgradeCode) && MsiPackageHelper.IsInstalled(upgradeCode))
            {
                string currentVersion = MsiPackageHelper.GetInstalledVersionByUpgradeCode(upgradeCode);
                string msiVersion = MsiPackageHelper.GetProductVersion(msiPath);
                // When several installed products share the upgrade code, only the first one
                // enumerated is targeted by the uninstall.
                string uninstallProductCode = Installer.EnumRelatedProducts(upgradeCode).FirstOrDefault();
                
                // e.g. MISADEX_uninstall_3.2.0.txt; a launch exception is written here too.
                string logPathUninstall = Path.Combine(loggingTargetFolder, "MISADEX_uninstall_" + currentVersion + ".txt");
                
                if (!string.IsNullOrEmpty(currentVersion) && !string.IsNullOrEmpty(msiVersion))
                {
                    // Version's constructor requires two to four dot-separated numeric parts. A
                    // version string in another form throws here, outside any catch in this
                    // method.
                    Version existing = new Version(currentVersion);
                    Version setupMsi = new Version(msiVersion);

                    // Example: installed 3.2.0 against package 3.1.5 gives true and prompts.
                    // Installed 3.1.5 against package 3.2.0, or equal versions, falls through to
                    // return 0 without asking.
                    if (existing > setupMsi)
                    {
                        string warning = $"This Setup.exe would install ZENLELIO Microscopy Installer version {setupMsi} but a higher version {currentVersion} is already installed.{Environment.NewLine}{Environment.NewLine}Do you want to uninstall version {currentVersion}?";
                        string caption = "Uninstall ZENLELIO Microscopy Installer?";
                        MessageBoxButtons buttons = MessageBoxButtons.YesNo;

                        DialogResult result = MessageBox.Show(warning, caption, buttons, MessageBoxIcon.Question);
                        if (result == DialogResult.Yes)
                        {
                            try
                            {
                                using (var process = new Process())
                                {
                                    process.StartInfo.FileName = "msiexec.exe";
                                    // /qb shows basic progress UI, /x removes the product by its
                                    // product code, and /log writes the log named after the
                                    // installed version.
                                    process.StartInfo.Arguments = $"/qb /x \"{uninstallProductCode}\" /log \"{logPathUninstall}\" ";
                                    process.StartInfo.Verb = "runas";
                                    process.Start();
                                    // The method blocks until msiexec exits, so Run's switch sees
                                    // the final uninstall exit code.
                                    process.WaitForExit();
                                    return process.ExitCode;
                                }
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    // The exception text goes into the uninstall log file. A
                                    // failure to write it is swallowed, and the method then
                                    // returns 0, as if nothing had been removed.
                                    File.WriteAllText(
                                    logPathUninstall,
                                    $"Msi uninstall threw Exception: {ex} with Message {ex.Message}");

                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            // Reached whenever no uninstall ran to completion, which Run treats as success.
            return 0;
        }
        
        private int StartMsiInstall(string msiPath)
        {
            if (string.IsNullOrEmpty(msiPath))
            {
                Console.WriteLine(@"MISADEX installation file not found.");
                return -1;
            }
            var loggingTargetFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Selmenex Zenlelio\Logging");
            Directory.CreateDirectory(loggingTargetFolder);

            if (msiPath != string.Empty)
            {
                // The ProductVersion is read again from the package only to name the install log.
                string msiVersion = MsiPackageHelper.GetProductVersion(msiPath);
                // Without a ProductVersion the name becomes MISADEX_install_.txt.
                string logPathInstall = Path.Combine(loggingTargetFolder, "MISADEX_install_" + msiVersion + ".txt");
                try
                {
                    using (var process = new Process())
                    {
                        process.StartInfo.FileName = "msiexec.exe";
                        // START_MISADEX=0 reaches the package as a public property; the tool is
                        // started separately by StartMISADEX.
                        process.StartInfo.Arguments = $"/i \"{msiPath}\" /log \"{logPathInstall}\" START_MISADEX=0";
                        process.StartInfo.Verb = "runas";
                        process.Start();
                        process.WaitForExit();
                        // The exit code is returned only after msiexec finishes, which is what
                        // Run's 1603 check and the -1 guard rely on.
                        return process.ExitCode;
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        // The log path is reused to record the launch exception. A failure to
                        // write it is ignored.
                        File.WriteAllText(
                        logPathInstall,
                        $"Msi start threw Exception: {ex} with Message {ex.Message}");

                    }
                    catch
                    {
                    }
                }
            }

            // Reached after a launch exception, so Run skips the configuration copy but still
            // starts the tool.
            return -1;
        }
        /// <summary>
        /// Only files directly inside the immediate subfolders of downloadFolder are examined.
        /// Files in downloadFolder itself and in deeper levels are not. The name comparison is
        /// exact and case-sensitive, and the first match in enumeration order wins.
        /// </summary>
        private string FindInstaller(string downloadFolder, string installerName = "ZenlelioMicroscopyInstaller.msi")
        {
            var directory = new DirectoryInfo(downloadFolder);

            foreach (var directoryInfo in directory.EnumerateDirectories().ToList())
            {
                foreach (var fileInfo in directoryInfo.GetFiles().ToList())
                {
                    if (fileInfo.Name == installerName)
                    {
                        return fileInfo.FullName;
                    }
                }

            }
            return string.Empty;
        }

        private void StartMISADEX()
        {
            // The executable path is fixed under the Program Files special folder, so the tool is
            // found only at that install location.
            var misadexInstallationFile = Path.Combine(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Selmenex Zenlelio\MicroscopyInstaller\"),
                "ZenlelioMicroscopyInstaller.exe");

            if (File.Exists(misadexInstallationFile))
            {
                using (var process = new Process())
                {
                    process.StartInfo.FileName = misadexInstallationFile;
                    // The process is started without waiting. Disposing the Process object
                    // releases only the handle, so the tool keeps running after setup exits.
                    process.Start();
                }
            }
            else
            {

                Console.WriteLine(@"Zenlelio Microscopy Installer not found.");
            }
        }
    }
}
