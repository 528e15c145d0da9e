/*
 * Tracks whether Windows needs a restart after installation steps, and arranges for the
 * application to run again after the next boot. The constructor compares the current system uptime
 * with the value saved in user settings at the last start. A smaller value means the machine was
 * restarted in between. It then saves the new value. DetectRebootRequest reads an installer's exit
 * code, a caller-defined reboot code, growth in RunOnce-style registry values since the caller's
 * earlier CountRunOnceRegistryEntries call, and an explicit flag, and sets the flags that
 * RebootRequired combines with the restart helper's pending check. Restart registration writes
 * this process's own quoted command line into the local machine RunOnce key.
 */
using DotNetWindowsRegistry;

using System;
using System.IO;
using System.Text;

using Microsoft.Win32;

using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Settings;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;


namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    /// <summary>
    /// This class handles the registry entries for restarting the application after installation.
    /// </summary>
    public class RebootService : IRebootService
    {
        /// <summary>
        /// Windows runs each value under this key once at the next logon and then removes it.
        /// RegisterForRunOnce writes the restart command here.
        /// </summary>
        private const string RunOnceSubKeyName = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";

        /// <summary>
        /// Windows Installer result codes for success with a reboot initiated (1641) and success
        /// with a reboot required (3010). 1641 is also the process exit code after the user accepts
        /// a restart.
        /// </summary>
        private const int SuccessRebootInitiated = 1641;
        private const int SuccessRebootRequired = 3010;

        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly IRegistry registry;
        private readonly IWindowsRestartHelper windowsRestartHelper;
        private readonly IUserSettings userSettings;

        /// <summary>
        /// These two flags feed RebootRequired. Within this class they are only ever set to true.
        /// </summary>
        private bool rebootRequired;
        private bool rebootInitiated;

        public RebootService(IRegistry registry, IWindowsRestartHelper restartHelper, IUserSettings userSettings)
        {
            this.registry = registry;
            windowsRestartHelper = restartHelper;
            this.userSettings = userSettings;

            // The order matters: the uptime is read once, compared with the saved value, and only
            // then written back. Updating first would make the comparison see its own value.
            var lastBootUpTickCount = GetLastBootUpTickCount();
            RebootOccurred = CheckIfRebootOccured(lastBootUpTickCount);
            UpdateLastBootUpTickCount(lastBootUpTickCount);
        }

        /// <summary>
        /// Gets a value indicating whether reboot was occurred recently or not.
        /// </summary>
        public bool RebootOccurred { get; }

        /// <summary>
        /// Gets whether reboot is requested or not.
        /// </summary>
        public bool RebootRequired => rebootRequired || rebootInitiated || windowsRestartHelper.IsWindowsRestartPending();

        /// <summary>
        /// The checks run in a fixed order and the first match returns true. Only the two Windows
        /// Installer codes also register the restart immediately. The parameter rebootRequired
        /// hides the field, which is why the field is written through this. preRunCount should come
        /// from CountRunOnceRegistryEntries taken before the installer ran.
        /// </summary>
        public bool DetectRebootRequest(int exitCode, int preRunCount, int rebootCode, bool rebootRequired = false)
        {
            if (exitCode.In(SuccessRebootInitiated, SuccessRebootRequired))
            {
                logger.Info("An initiated reboot was detected.");
                rebootInitiated = true;
                RegisterRestart();
                return true;
            }


            // A rebootCode of zero or less turns off the package-specific check. For example, with
            // rebootCode 5 and exitCode 5 a restart is marked as required, while exitCode 0 falls
            // through to the registry check.
            if (rebootCode > 0)
            {
                if (exitCode == rebootCode)
                {
                    logger.Info($"Exit code {exitCode} marks a pending restart.");
                    this.rebootRequired = true;
                    return true;
                }
            }

            // Example: 2 values before the run and 3 after means the installer queued work for the
            // next boot, so a restart is required. Equal or fewer values do not count.
            var postRunCount = CountRunOnceRegistryEntries();
            if (postRunCount > preRunCount)
            {
                logger.Info(
                    $"Before executing the installation, {preRunCount} runOnce-Entries, after installation {postRunCount} runOnce Entries were found. This marks the requirement for a windows restart.");
                this.rebootRequired = true;
                return true;
            }

            // This is the caller's parameter, not the field.
            if (rebootRequired)
            {
                logger.Info("Reboot is required.");
                this.rebootRequired = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Registers the relaunch and marks a restart as required, but does not restart Windows.
        /// </summary>
        public void PrepareForRestart()
        {
            RegisterRestart();
            rebootRequired = true;
        }

        public void CheckPendingRebootRequest()
        {
            // RebootRequired also reports a Windows restart that is pending for reasons outside
            // this service.
            if (RebootRequired)
            {
                logger.Info("Reboot request pending. Showning restart window.");
                ShowRestartDialog(StringResources.PendingRestartDetected);
            }
        }

        /// <summary>
        /// Show a message box with the given message and, in positive case, restart the application or the system.
        /// </summary>
        /// <param name="message">The message to show in the dialog.</param>
        public void ShowRestartDialog(string message)
        {
            // The dialog blocks until the user answers. Answering No leaves everything unchanged.
            var result = MISADEXMessageBox.ShowDialog(message, MessageBoxType.Warning, System.Windows.MessageBoxButton.YesNo);
            if (result == System.Windows.MessageBoxResult.Yes)
            {
                RegisterMISADEXRestartAndInitiateReboot();
                // The process ends right after the reboot request, using 1641 as its exit code. No
                // code after this call runs.
                Environment.Exit(SuccessRebootInitiated);
            }
        }

        /// <summary>
        /// Sums the number of values under the three local machine keys. Missing keys count as
        /// zero. The result is only meaningful when compared with another count from this same
        /// method.
        /// </summary>
        public int CountRunOnceRegistryEntries()
        {
            var keys = new string[]
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce",
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnceEx",
                "SYSTEM\\CurrentControlSet\\Control\\Session Manager"
            };
            var count = 0;
            foreach (var key in keys)
            {
                count += CountRegistryEntries(key);
            }

            return count;
        }

        public void RegisterMISADEXRestartAndInitiateReboot()
        {
            // Registering first ensures the relaunch command is in RunOnce before the shutdown
            // request is sent.
            RegisterRestart();

            logger.Info("Restarting Windows...");
            windowsRestartHelper.ExitWindows(RestartOptions.Reboot, false);
            rebootInitiated = true;
        }

        /// <summary>
        /// Register program for restart at next system boot.
        /// </summary>
        private void RegisterRestart()
        {
            var args = Environment.GetCommandLineArgs();
            // Passing null strips the extension from the first argument, for example
            // "C:\Misadex\Setup.dll" becomes "C:\Misadex\Setup".
            args[0] = Path.ChangeExtension(args[0], null);
            // Each argument is quoted as needed and then joined with single spaces, so it can be
            // split back into the same arguments at relaunch.
            var commandLine = string.Join(" ", Array.ConvertAll(args, QuoteArgument));
            // The fixed value name means a repeated registration overwrites the earlier command
            // instead of adding a second one.
            RegisterForRunOnce("MISADEX", commandLine);

            logger.Info("MISADEX registered for restart: " + commandLine);
        }

        /// <summary>
        /// Gets the current LastBootUpTickCount.
        /// </summary>
        /// <returns>Current LastBootUpTickCount.</returns>
        private long GetLastBootUpTickCount()
        {
            // TickCount64 counts milliseconds since the system started, so it starts again near
            // zero after each boot.
            return Environment.TickCount64;
        }

        /// <summary>
        /// Checks if reboot was occurred since last MISADEX session.
        /// </summary>
        /// <param name="lastBootUpTickCount">Current LastBootUpTickCount.</param>
        /// <returns>True if reboot was occurred, false otherwise.</returns>
        private bool CheckIfRebootOccured(long lastBootUpTickCount)
        {
            try
            {
                logger.Info($"Current LastBootUpTickCount: {lastBootUpTickCount}, saved LastBootUpTickCount in UserSettings: {userSettings.LastBootUpTickCount}");

                // On a first run there is no saved value yet, so no reboot is reported.
                if (userSettings.LastBootUpTickCount == null)
                {
                    logger.Warn("No entry was found for LastBootUpTickCount in user settings.");
                    return false;
                }

                // Example: a saved value of 9,000,000 ms and a current value of 120,000 ms mean
                // the counter restarted, so a reboot happened since the last session.
                if (lastBootUpTickCount < userSettings.LastBootUpTickCount)
                {
                    logger.Info("LastBootUpTickCount comparison indicates a reboot occurred.");
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any failure while reading the settings is logged and treated as no reboot.
                logger.Error("An error occurred while checking reboot status: " + ex.Message);
                return false;
            }
        }

        private void UpdateLastBootUpTickCount(long lastBootUpTickCount)
        {
            // The saved value is overwritten on every construction, so the next check compares
            // against this session.
            userSettings.LastBootUpTickCount = lastBootUpTickCount;
            logger.Info($"LastBootUpTickCount is updated in UserSettings: {lastBootUpTickCount}");
        }

        private int CountRegistryEntries(string key)
        {
            // Opens the local machine hive in the default registry view. A key that does not exist
            // yields null and counts as zero.
            var subKey = registry.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(key);
            if (subKey is null)
            {
                return 0;
            }

            // Only the key's values are counted, not its subkeys.
            return subKey.GetValueNames().Length;
        }

        /// <summary>
        /// Quotes an argument using the Windows command-line parsing rules. An argument that is not
        /// empty and has no space, tab or quote is returned unchanged, while an empty argument
        /// becomes a pair of quotes. Example: C:\My Dir\ becomes "C:\My Dir\\", where the trailing
        /// backslash is doubled so the closing quote is not escaped.
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            {
                return arg;
            }

            var sb = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Backslashes right before a quote are doubled, and one more is added to escape
                // the quote itself. In any other position they are copied as they are. Example:
                // a\"b becomes a\\\"b inside the quotes.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }

            // Trailing backslashes come right before the closing quote, so they are doubled.
            sb.Append('\\', backslashes * 2).Append('"');
            return sb.ToString();
        }

        private void RegisterForRunOnce(string applicationId, string commandLine)
        {
            var regKey = registry.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            WriteRegistryValue(regKey, RunOnceSubKeyName, applicationId, commandLine);
        }

        private void WriteRegistryValue(IRegistryKey regKey, string keyName, string name, string value)
        {
            using IRegistryKey? subKey = regKey.CreateSubKey(keyName);
            if (subKey is null)
            {
                // When the key cannot be obtained, nothing is written and no error is reported.
                return;
            }

            subKey.SetValue(name, value, RegistryValueKind.String);
        }
    }
}
