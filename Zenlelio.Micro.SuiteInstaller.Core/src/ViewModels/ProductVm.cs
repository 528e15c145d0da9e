/*
 * Presents a product as a tree node whose children are its versions, with a ProductVersionFilter
 * deciding which of them are exposed. Versions lists the exposed ones highest first, and
 * GetLatestOrInstalledVersion picks from that list. DefaultVersion, InfoUrl, LicenseState and the
 * compatibility flag derive from that pick, so each read re-evaluates the filter and the settings.
 * Init computes ShowChildren and SelectedVersion only after base.Init, so they read the children
 * as initialised.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Customization;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public class ProductVm : TreeNodeVm<ProductVersionVm>
    {
        private readonly ProductVersionFilter productVersionFilter;

        public ProductVm(ProductVersionFilter productVersionFilter)
        {
            this.productVersionFilter = productVersionFilter;
        }

        public string AutomationId => this.Name;

        public string BusinessUnit
        {
            get => this.GetProperty(() => this.BusinessUnit);
            private set => this.SetProperty(() => this.BusinessUnit, value);
        }

        public string Name
        {
            get => this.GetProperty(() => this.Name);
            private set => this.SetProperty(() => this.Name, value);
        }

        public bool ShowChildren
        {
            get => GetProperty(() => this.ShowChildren);
            private set => this.SetProperty(() => this.ShowChildren, value);
        }

        public Version DefaultVersion => GetLatestOrInstalledVersion()?.Version;

        public override string InfoUrl => GetLatestOrInstalledVersion()?.InfoUrl;

        public ProductDataModel ProductDataModel
        {
            get { return (ProductDataModel)this.DataModel; }
        }

        /// <summary>
        /// Only versions passing the filter are considered, so an installed version hidden by it
        /// does not count.
        /// </summary>
        public bool IsInstalled => Versions.Any(v => v.IsInstalled);

        public bool IsInstalledOrLatestVersionCompatibleWithCurrentWinOSVersion
        {
            get => this.CheckInstalledOrLatestVersionCompatibleWithCurrentWinOSVersion();
        }

        /// <summary>
        /// Unknown when the filter leaves no version.
        /// </summary>
        public LicenseState LicenseState => this.GetLatestOrInstalledVersion()?.LicenseState ?? LicenseState.Unknown;

        public IEnumerable<ProductVersionVm> Versions =>
            this.ProductVersions.OrderByDescending(c => c.Version);

        /// <summary>
        /// ShowAll, then ShowLatest, then an explicit version list is tried, in that order of
        /// priority. With no children, ShowLatest returns an empty array.
        /// </summary>
        public IEnumerable<ProductVersionVm> ProductVersions
        {
            get
            {
                IEnumerable<ProductVersionVm> allProductVersions = this.Children.OfType<ProductVersionVm>();

                if (this.productVersionFilter.ShowAll)
                {
                    return allProductVersions.ToList();
                }
                else if (this.productVersionFilter.ShowLatest)
                {
                    ProductVersionVm productVersion = allProductVersions.OrderByDescending(c => c.Version).FirstOrDefault();
                    return productVersion == null ? Array.Empty<ProductVersionVm>() : new ProductVersionVm[] { productVersion };
                }
                else
                {
                    List<ProductVersionVm> filteredVersions = [];
                    // The result follows the filter's own order and skips versions with no
                    // matching child. A filter of [2.0, 5.0, 1.0] with children 1.0 and 2.0 gives
                    // [2.0, 1.0]; a version listed twice appears twice.
                    foreach (Version version in this.productVersionFilter.Versions)
                    {
                        ProductVersionVm productVersion = allProductVersions.FirstOrDefault(p => p.Version == version);
                        if (productVersion != null)
                        {
                            filteredVersions.Add(productVersion);
                        }
                    }
                    return filteredVersions;
                }

            }
        }

        public ProductVersionVm SelectedVersion
        {
            get => this.GetProperty(() => this.SelectedVersion);
            set => this.SetProperty(() => this.SelectedVersion, value);
        }

        public ProductVersionVm GetLatestOrInstalledVersion()
        {
            // Settings are fetched anew on each call, so switching offline mode changes the pick
            // without reinitialising.
            var settings = ServiceLocator.GetInstance<IUserSettings>();

            // Offline, the highest exposed version is chosen regardless of installation; online,
            // the highest installed one wins. For example, exposed 3.0, 2.0 (installed) and 1.0
            // give 2.0 online and 3.0 offline; the result is null when nothing is exposed.
            if (settings.OfflineMode)
            {
                return this.Versions.FirstOrDefault();
            }
            return this.Versions.FirstOrDefault(v => v.IsInstalled) ?? this.Versions.FirstOrDefault();
        }

        public sealed override void Init(ITreeNodeQualifier treeNodeQualifier = null)
        {
            if (this.DataModel is ProductDataModel model)
            {
                this.BusinessUnit = model.BusinessUnit;
                this.Name = model.Name;
            }
            base.Init(treeNodeQualifier);
            // True only when more than one version passes the filter.
            this.ShowChildren = this.ProductVersions.Count() > 1;
            // Set once here; later changes to the filter or to offline mode do not update it.
            this.SelectedVersion = this.GetLatestOrInstalledVersion();
        }

        public override string ToString()
        {
            return this.Name;
        }

        public void CheckLicenseState()
        {
            try
            {
                // Only exposed versions are rechecked. If one check throws, the remaining checks
                // are skipped, but LicenseState is still raised.
                foreach (var version in this.Versions)
                {
                    version.CheckLicenseState();
                }
            }
            finally
            {
                this.RaisePropertyChanged(nameof(this.LicenseState));
            }
        }

        /// <summary>
        /// Used to set usability of download button on view
        /// </summary>
        /// <returns>true if the installed or latest version is compatible with the currently installed operating system.
        /// False if no such version exists or if it does not support the currently installed operating system.</returns>
        private bool CheckInstalledOrLatestVersionCompatibleWithCurrentWinOSVersion()
        {
            var latest = GetLatestOrInstalledVersion();
            return latest != null && latest.IsCompatibleWithCurrentWinOSVersion;
        }
    }
}
