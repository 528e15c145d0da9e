/*
 * Represents one product as the set of all its versions. The main constructor selects every
 * metadata entry with the given id, takes identity and URLs from the highest ProductVersion, and
 * builds one ProductVersionDataModel per entry, newest first. Installation state and installed
 * version are derived from base packages across those versions. IsValid checks the product fields
 * and then each version. Equality uses Id alone, so products with the same id collapse into one
 * entry in hashed sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

public class ProductDataModel : TreeNodeDataModel
{
    /// <summary>
    /// Kept unlocalized; the BusinessUnit property passes it through GetLocalizedString on every
    /// read.
    /// </summary>
    private readonly string businessUnit;

    /// <summary>
    /// Logger instance
    /// </summary>
    private static readonly ILog logger = Log4NetWrapper.GetLogger(typeof(ProductDataModel));

    public ProductDataModel(string id, string businessUnit, string productName, string infoUrl, string installInfoUrl, PackageDbDataModel packageDb)
        : base((DataProviderMetadata)null)
    {
        Id = id;
        this.businessUnit = businessUnit;
        Name = productName;
        InfoUrl = infoUrl;
        InstallInfoUrl = installInfoUrl;
        PackageDb = packageDb;
    }

    public ProductDataModel(ProductDataModel src)
        : base(src)
    {
        this.businessUnit = src.BusinessUnit;
        ProductMetadata = src.ProductMetadata;
    }

    public ProductDataModel(PackageDbDataModel packageDb, string productId)
        : base(packageDb.DataProvider)
    {
        PackageDb = packageDb;

        // Sorting newest first makes First the highest version and fixes the order of Versions;
        // for example, versions 1.0, 2.1 and 1.5 become 2.1, 1.5, 1.0. An id with no matching
        // entry makes First throw.
        var allProducts = packageDb.PackageDbMetadata.Products.Where(p => p.Id == productId).OrderByDescending(p => p.ProductVersion).ToList();

        ProductMetadata = allProducts.First();
        Id = ProductMetadata.Id;
        this.businessUnit = ProductMetadata.BusinessUnit;
        Name = ProductMetadata.Name;
        InfoUrl = ProductMetadata.ProductInfoUrl;
        InstallInfoUrl = ProductMetadata.ProductInstallInfoUrl;

        var productMetadata = allProducts.OrderByDescending(p => p.ProductVersion).First();
        Id = productMetadata.Id;
        this.businessUnit = productMetadata.BusinessUnit;
        Name = productMetadata.Name;
        InfoUrl = productMetadata.ProductInfoUrl;
        InstallInfoUrl = productMetadata.ProductInstallInfoUrl;

        // read all versions of this product
        foreach (ProductMetadata metadata in allProducts)
        {
            // Each version receives this product as its parent and the database's DataProvider.
            var productVersion = new ProductVersionDataModel(this, metadata, packageDb.DataProvider);
            Versions.Add(productVersion);
        }
    }

    public string BusinessUnit => GetLocalizedString(businessUnit);

    public ProductMetadata ProductMetadata { get; set; }
        public List<ProductVersionDataModel> Versions { get; } = new List<ProductVersionDataModel>();
        public override IEnumerable<PackageDataModel> AllPackages => Versions.SelectMany(c => c.AllPackages);

        /// <summary>
        /// Indicates if one of the contained product packages is installed
        /// </summary>
        public bool IsInstalled => AllPackages.Any(p => p.IsBasePackage && p.IsInstalled);

        /// <summary>
        /// Indicates the installed product version
        /// </summary>
        public Version InstalledVersion
        {
            // When several versions have an installed base package, the first one in Versions
            // order wins, which is the newest for a product built from metadata.
            get
            {
                if (IsInstalled == false)
                {
                    return null;
                }

                // Takes the version of the installed base package that made IsInstalled true.
                return AllPackages.First(p => p.IsBasePackage && p.IsInstalled).Category.ProductVersion.Version;
            }
        }

        public override IEnumerable<ITreeNodeDataModel> Children => Versions;

        public override void AddChild(ITreeNodeDataModel child)
        {
            // Children of any other type are ignored without notice.
            if (child is ProductVersionDataModel productVersion)
            {
                Versions.Add(productVersion);
            }
        }

        public bool IsValid()
        {
            // check product id
            if (Id.IsNullOrWhiteSpace())
            {
                logger.Error($"Product id '{Id}' is not valid");
                return false;
            }

            // check product name
            if (Name.IsNullOrWhiteSpace())
            {
                logger.Error($"Product name '{Name}' is not valid");
                return false;
            }

            // verify the version collection
            HashSet<ProductVersionDataModel> allVersions = new HashSet<ProductVersionDataModel>();
            // Duplicates are found through ProductVersionDataModel equality, which means the same
            // Id and Version. The loop returns at the first duplicate or invalid version, so later
            // versions are neither checked nor logged.
            foreach (ProductVersionDataModel category in this.Versions)
            {
                // The duplicate check runs before the version's own IsValid, so a repeated entry
                // is reported as a duplicate even if it is also invalid.
                if (allVersions.Contains(category))
                {
                    logger.Error($"Detected model validation error (ProductVersion '{category.Id}{category.Version}' is duplicate)!");
                    return false;
                }

                if (category.IsValid() == false)
                    return false;

                allVersions.Add(category);
            }

            // version validation is ok
            logger.Info($"Validated successfully product '{Name}' (Packages: {AllPackages.Count()})!");

            return true;
        }

        #region overrides

        public override bool Equals(object obj)
        {
            // Only Id takes part, matching GetHashCode. Two products with the same id but
            // different names or versions count as equal, and two null ids compare equal.
            return obj is ProductDataModel product && Id == product.Id;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Id);
        }

        public override string ToString()
        {
            return $"{Name} (BU: {BusinessUnit}, Versions: {Versions.Count})";
        }

        #endregion
}
