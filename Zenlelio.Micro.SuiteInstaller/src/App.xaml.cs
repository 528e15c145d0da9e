/*
 * Starts the installer's WPF application, lets only one copy proceed, reads command-line switches
 * and, unless told otherwise, relaunches itself elevated before handing control to a
 * StartupHandler. The switches decide three things: whether the elevation step runs, what
 * ApplicationEnvironment.DownloadOnly holds and what is passed to ConfigureApplication. The
 * elevation path ends this process, so the UI is built either by an elevated copy or when
 * elevation is skipped, unneeded or fails.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows;
using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.Utilities;
using Forms = System.Windows.Forms;

namespace Zenlelio.Micro.SuiteInstaller
{
    /// <summary>
    /// Application Entrance
    /// </summary>
    public partial class App : SingleInstanceApplication
    {
        //Use Log4NET for logging
        private static readonly ILog logger = Log4NetWrapper.GetLogger(typeof(App));

        public App() : base()
        {
            // Product ID plus the AppDomain friendly name, so copies of the same product and
            // executable share one instance ID.
            this.ApplicationInstanceID = (ApplicationEnvironment.ProductId.ToString() + "\\" + System.AppDomain.CurrentDomain.FriendlyName);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // A later copy returns here without building any UI.
            if (!IsFirstInstance)
            {
                //If this application is already running, stop here
                logger.Error("MicroscopyInstaller is already running. Terminating", null);
                return;
            }

            bool bypassZenlelioIDCheck = false;
            bool downloadOnly = false;
            bool restartedAsAdmin = false;

            if (e.Args.Length > 0)
            {
                foreach (string argument in e.Args)
                {
                    // Leading and trailing spaces, dashes and slashes are stripped, so
                    // "--DownloadOnly" and "/downloadonly" both match; unknown arguments are
                    // ignored.
                    switch (argument.ToLowerInvariant().Trim(new char[] { ' ', '-', '/' }))
                    {
                        case "bypasszeissid":
                            bypassZenlelioIDCheck = true;
                            break;
                        case "downloadonly":
                            downloadOnly = true;
                            break;
                        // The elevated copy receives this switch, so it skips the admin check and
                        // does not restart again. The ID-check bypass switch is passed on as well.
                        case "restartedasadmin":
                            restartedAsAdmin = true;
                            break;
                    }
                }
            }

            //No need to restart when downloading only
            if (!downloadOnly && !restartedAsAdmin)
            {
                // Returns only when the user is already an administrator or the relaunch threw;
                // otherwise the process exits inside this call.
                RestartMISADEXWithAdminRights(bypassZenlelioIDCheck);
            }

            ApplicationEnvironment.DownloadOnly = downloadOnly;

            StartupHandler startupHandler = new StartupHandler();
            startupHandler.ConfigureApplication(Current, bypassZenlelioIDCheck, downloadOnly);
            startupHandler.StartUI();
        }

        private void RestartMISADEXWithAdminRights(bool bypassZenlelioIDCheck)
        {
            try
            {
                bool isAdmin = IsCurrentUserAnAdmin();
                logger.Info("User has admin rights: " + isAdmin, null);

                if (!isAdmin)
                {
                    logger.Info("Application will be restarted with admin rights.", null);

                    // A hidden cmd runs PowerShell, waits 1500 ms, then starts this executable
                    // with runAs, which raises the UAC prompt; quotes in the path are doubled for
                    // the single-quoted literal, so O'Brien becomes O''Brien.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = "cmd.exe",
                        UseShellExecute = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = "/c powershell -Command \"Start-Sleep -Milliseconds 1500; Start-Process '" + Forms.Application.ExecutablePath.Replace("'", "''") + "' -ArgumentList " + (bypassZenlelioIDCheck ? "'restartedAsAdmin','bypassZeissID'" : "'restartedAsAdmin'") + " -Verb runAs\""
                    });

                    // Exits without waiting; if the UAC prompt is declined, no copy keeps running.
                    System.Environment.Exit(0);
                }
            }
            catch (Exception e)
            {
                // On failure startup continues unelevated.
                logger.Error("Exception has occurred when restarting MISADEX: " + e?.ToString(), null);
            }
        }

        private bool IsCurrentUserAnAdmin()
        {
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal principal = new WindowsPrincipal(identity);
                    return principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch (Exception e)
            {
                logger.Error("Exception has occurred when checking user role: " + e?.ToString(), null);
                // Any failure counts as non-admin, which triggers a restart attempt.
                return false;
            }
        }
    }
}
