using System;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    /// <summary>
    /// The manager exposes whether the licence still needs acceptance and raises LicenseAgreed when
    /// it is accepted.
    /// </summary>
    public interface IStartupLicenseManager
    {
        event EventHandler LicenseAgreed;

        bool IsLicenseAgreementPending { get; }

        void Initialize();
        bool ShowLicenseAgreementDialog();
    }
}
