/*
 * Gates startup on acceptance of the EULA embedded in this assembly. ShowLicenseAgreementDialog
 * hashes the embedded PDF with SHA-256 and compares it with the hash stored in user settings; a
 * match or a fresh acceptance clears the pending flag and raises LicenseAgreed, while rejection
 * shuts the application down.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Managers
{
    public class StartupLicenseManager : IStartupLicenseManager
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();
        private readonly IDialogService dialogService;
        private readonly IUserSettings userSettings;
        /// <summary>
        /// Starts as pending and is only ever set to false, so LicenseAgreed can fire at most once
        /// per instance.
        /// </summary>
        private bool isLicenseAgreementPending = true;

        public StartupLicenseManager(IUserSettings userSettings, IDialogService dialogService)
        {
            this.userSettings = userSettings;
            this.dialogService = dialogService;
        }

        public event EventHandler LicenseAgreed;

        public bool IsLicenseAgreementPending
        {
            get => this.isLicenseAgreementPending;
            private set
            {
                // The event fires only on an actual change, so repeated calls after acceptance
                // raise nothing.
                if (value != this.isLicenseAgreementPending)
                {
                    this.isLicenseAgreementPending = value;
                    this.LicenseAgreed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void Initialize()
        {
        }

        public bool ShowLicenseAgreementDialog()
        {
            string embeddedResourceSha256 = ComputeEmbeddedResourceSha256("Zenlelio.Micro.SuiteInstaller.Core.Resources.EULA.pdf");
            // Any change to the embedded EULA yields a new hash and asks the user again, even
            // after an earlier acceptance.
            if (this.userSettings.AcceptedEulaFileHash != embeddedResourceSha256)
            {
                AcceptLicenseDialogVm dialog = new AcceptLicenseDialogVm();
                bool? isAccepted = this.dialogService.ShowDialog(dialog);

                if (isAccepted == true)
                {
                    // The hash is stored before the flag changes, so LicenseAgreed handlers
                    // already see the accepted hash in user settings.
                    this.userSettings.AcceptedEulaFileHash = embeddedResourceSha256;
                    this.IsLicenseAgreementPending = false;
                    logger.Info($"EULA is accepted. EULA file hash: {embeddedResourceSha256}.");
                }
                else
                {
                    logger.Warn("License rejected, application terminated!");
                    // Exit code -1 marks the rejection; the method still returns false to its
                    // caller.
                    System.Windows.Application.Current.Shutdown(-1);
                    return false;
                }
            }
            else
            {
                this.IsLicenseAgreementPending = false;
            }

            return true;
        }

        private static string ComputeEmbeddedResourceSha256(string resourceFullName)
        {
            if (string.IsNullOrEmpty(resourceFullName))
            {
                throw new ArgumentNullException(nameof(resourceFullName));
            }

            Assembly assembly = Assembly.GetExecutingAssembly();
            try
            {
                using (Stream stream = assembly.GetManifestResourceStream(resourceFullName))
                {
                    if (stream == null)
                    {
                        return null;
                    }

                    using (SHA256 sha256 = SHA256.Create())
                    {
                        // BitConverter gives dash-separated uppercase pairs such as AB-01;
                        // removing the dashes and lowercasing gives ab01.
                        return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
                    }
                }
            }
            catch
            {
                // Any failure while reading or hashing returns null instead of throwing.
                return null;
            }
        }
    }
}
