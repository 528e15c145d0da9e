using System;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    /// <summary>
    /// The manager exposes whether the licence still needs acceptance and raises LicenseAgreed when
    /// it is accepted.
    /// </summary>
    /// <remarks>
    /// Handles acceptance of the licence agreement at startup.
    /// </remarks>
    public interface IStartupLicenseManager
    {
        event EventHandler LicenseAgreed;

        bool IsLicenseAgreementPending { get; }

        void Initialize();
        /// <summary>
        /// Returns whether the user accepted; acceptance also raises LicenseAgreed.
        /// </summary>
        bool ShowLicenseAgreementDialog();
    }
}
