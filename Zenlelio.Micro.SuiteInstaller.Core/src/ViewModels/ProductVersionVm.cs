/*
 * Presents one product version as a tree node whose children are categories. Init copies the name
 * and version from the ProductVersionDataModel before the base initialisation runs. Compatibility
 * compares the model's optional minimum and maximum Windows versions with the running OS version.
 * The license state is looked up lazily through ILicenseManager, using the model's licenses and
 * publish date, and is cached until CheckLicenseState runs again.
 */
using System;
using System.Linq;

using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public class ProductVersionVm : TreeNodeVm<CategoryVm>
    {
        private readonly Version win11OSMinimumVersion = new Version("10.0.22000.0");
        private LicenseState? licenseState;

        public string AutomationId => this.Version.ToString();

        public string ProductId => this.DataModel.Id;

        /// <summary>
        /// The node's data model as the product version it always is for this node type.
        /// </summary>
        public new ProductVersionDataModel DataModel => (ProductVersionDataModel)base.DataModel;

        public string ProductName
        {
            get => this.GetProperty(() => this.ProductName);
            private set => this.SetProperty(() => this.ProductName, value);
        }

        public Version Version
        {
            get => this.GetProperty(() => this.Version);
            private set => this.SetProperty(() => this.Version, value);
        }

        public bool IsCompatibleWithCurrentWinOSVersion
        {
            get
            {
                // A null bound is open, and both bounds are inclusive. With only a minimum of
                // 10.0.22000.0, an OS reporting 10.0.19045.0 fails and one reporting 10.0.22631.0
                // passes.
                if (this.DataModel is ProductVersionDataModel model &&
                    (model.MinimumWinOSVersion == null || model.MinimumWinOSVersion <= Environment.OSVersion.Version) &&
                    (model.MaximumWinOSVersion == null || model.MaximumWinOSVersion >= Environment.OSVersion.Version))
                {
                    return true;
                }
                return false;
            }
        }

        public string ProductVersionNotCompatibleTooltip => string.Format(StringResources.ProductVersionNotCompatibleMessage, this.ResolveWinOSName());

        public System.Collections.Generic.IEnumerable<CategoryVm> Categories => this.Children.OfType<CategoryVm>();

        public bool IsInstalled => this.DataModel.IsInstalled;

        public bool HasLicenseActivationToolDefined => this.DataModel.LicenseActivationTool is not null;

        /// <summary>
        /// Both flags need an Unactivated license and are split by HasLightMode, so at most one of
        /// them is true.
        /// </summary>
        public bool HasLightModeWithNoLicense => ((ProductVersionDataModel)this.DataModel).HasLightMode && this.LicenseState is LicenseState.Unactivated;

        public bool HasNoLicense => !((ProductVersionDataModel)this.DataModel).HasLightMode && this.LicenseState is LicenseState.Unactivated;

        public LicenseState LicenseState
        {
            get
            {
                if (this.licenseState is null)
                {
                    CheckLicenseState();
                }

                return this.licenseState!.Value;
            }
        }

        /// <summary>
        /// Compares against the parent's DefaultVersion, which can be an installed older version
        /// rather than the highest one; false when the parent is not a ProductVm.
        /// </summary>
        private bool IsLatestVersion => (this.Parent as ProductVm)?.DefaultVersion == this.Version;

        /// <summary>
        /// Windows 11 still reports major version 10, so builds from 10.0.22000.0 up are mapped to
        /// 11. Others return their major number, for example 10 for 10.0.19045 and 6 for 6.3.9600.
        /// </summary>
        public int ResolveWinOSName()
        {
            if (Environment.OSVersion.Version >= win11OSMinimumVersion)
            {
                return 11;
            }
            else
            {
                return Environment.OSVersion.Version.Major;
            }
        }

        public override void Init(ITreeNodeQualifier treeNodeQualifier = null)
        {
            if (this.DataModel is ProductVersionDataModel model)
            {
                this.ProductName = model.Name;
                this.Version = model.Version;
            }

            base.Init(treeNodeQualifier);
        }

        public void CheckLicenseState()
        {
            try
            {
                var licenseDescriptions = ((ProductVersionDataModel)this.DataModel).Licenses;
                var productVersion = ((ProductVersionDataModel)this.DataModel).PublishDate;
                var licenseManager = ServiceLocator.GetInstance<ILicenseManager>();
                // A missing publish date is passed on as null.
                this.licenseState = licenseManager.GetLicenseState(licenseDescriptions, productVersion?.DateTime);
            }
            finally
            {
                // The two flags derive from LicenseState, so they are notified too; all three are
                // raised even when the lookup throws.
                this.RaisePropertyChanged(nameof(this.LicenseState));
                this.RaisePropertyChanged(nameof(this.HasLightModeWithNoLicense));
                this.RaisePropertyChanged(nameof(this.HasNoLicense));
            }
        }

        public override bool Equals(object obj)
        {
            // Compatibility is part of equality but not of the hash; equal instances still share
            // ProductId and Version, so their hashes match.
            return obj is ProductVersionVm vm &&
                   this.ProductId == vm.ProductId &&
                   this.Version == vm.Version &&
                   this.IsCompatibleWithCurrentWinOSVersion == vm.IsCompatibleWithCurrentWinOSVersion;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ProductId, Version);
        }

        public override string ToString()
        {
            return Version.ToString();
        }
    }
}
