/*
 * Presents one package as a tree node: Init copies its name and version from the PackageDataModel.
 * The license state is fetched from the ILicenseManager on first read and then cached.
 * CheckLicenseState refreshes it and notifies bindings whether or not the lookup succeeds.
 */
using System;

using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public class PackageVm : TreeNodeVm
    {
        private LicenseState? licenseState;

        public string Name
        {
            get => this.GetProperty(() => this.Name);
            set => this.SetProperty(() => this.Name, value);
        }

        public Version Version
        {
            get => this.GetProperty(() => this.Version);
            set => this.SetProperty(() => this.Version, value);
        }

        public LicenseState LicenseState
        {
            get
            {
                if (this.licenseState is null)
                {
                    // If GetLicenseState throws, the finally block still raises the change
                    // notification, and the exception reaches this getter's caller with the state
                    // still unset.
                    CheckLicenseState();
                }

                return this.licenseState!.Value;
            }
        }

        public PackageDataModel PackageDataModel
        {
            get { return (PackageDataModel)this.DataModel; }
        }

        public bool IsInstalled => this.PackageDataModel.IsInstalled;

        /// <summary>
        /// The conditions short-circuit, so the license lookup happens only for packages whose
        /// model requires a license.
        /// </summary>
        public bool IsLicenseRequired => this.PackageDataModel.IsLicenseRequired && this.LicenseState is LicenseState.Unactivated && !this.IsInstalled;

        public sealed override void Init(ITreeNodeQualifier treeNodeQualifier = null)
        {
            base.Init(treeNodeQualifier);

            if (this.DataModel is PackageDataModel model)
            {
                this.Name = model.Name;
                this.Version = model.Version;
            }
        }

        public override string ToString()
        {
            // An unset IsChecked counts as unchecked, giving for example "Tool 1.2 X" when checked
            // and "Tool 1.2  " otherwise.
            return $"{Name} {Version} {(IsChecked.GetValueOrDefault() ? 'X' : ' ')}";
        }

        public void CheckLicenseState()
        {
            try
            {
                var licenseDescriptions = this.PackageDataModel.Licenses;
                var licenseManager = ServiceLocator.GetInstance<ILicenseManager>();
                this.licenseState = licenseManager.GetLicenseState(licenseDescriptions);
            }
            finally
            {
                this.RaisePropertyChanged(nameof(this.LicenseState));
            }
        }
    }
}
