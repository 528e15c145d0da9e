using System;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    /// <summary>
    /// Handles acceptance of the licence agreement at startup.
    /// </summary>
    public interface IStartupLicenseManager
    {
        event EventHandler LicenseAgreed;

        bool IsLicenseAgreementPending { get; }

        /// <summary>
        /// Returns whether the user accepted; acceptance also raises LicenseAgreed.
        /// </summary>
        bool ShowLicenseAgreementDialog();
    }
}
