/*
 * Models one version of a product as a node holding categories of packages, along with OS version
 * bounds, license data, install parameters and a publish date. The metadata constructor builds
 * CategoryDataModel children and install parameters from one ProductMetadata entry. Two other
 * constructors copy fields from an existing version, and one builds a bare version from a product
 * and a Version. IsValid rejects missing or all-zero versions, invalid licenses or tool, and
 * repeated categories or packages. ToProductMetaData turns the node back into a ProductMetadata
 * with cloned package entries. Equality and hashing use Id and Version, which is how
 * ProductDataModel.IsValid detects repeated versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

/// <summary>
/// Product version data model
/// </summary>
public class ProductVersionDataModel : TreeNodeDataModel
{
    /// <summary>
    /// Backing field for Version; it is assigned only in the constructors.
    /// </summary>
    private readonly Version version;
    /// <summary>
    /// Logger instance
    /// </summary>
    private static readonly ILog logger = Log4NetWrapper.GetLogger(typeof(ProductDataModel));

    /// <summary>
    /// The node's Name is the version string, or "?" when the metadata has no version. A version
    /// built that way is later rejected by IsValid, because Version is then null.
    /// </summary>
    public ProductVersionDataModel(
        ProductDataModel product,
        ProductMetadata versionMeta,
        DataProviderMetadata providerMetadata = null)
        : base(versionMeta.Id, versionMeta.ProductVersion?.ToString() ?? "?", versionMeta.ProductInfoUrl, versionMeta.ProductInstallInfoUrl, product)
    {
        Parent = product;

        this.version = versionMeta.ProductVersion;
        MinimumWinOSVersion = versionMeta.MinimumWinOSVersion;
        MaximumWinOSVersion = versionMeta.MaximumWinOSVersion;
        HasLightMode = versionMeta.HasLightMode;
        IsOutOfSupport = versionMeta.IsOutOfSupport;
        PublishDate = new DateTimeDataModel(versionMeta.PublishDate);

        // LicenseActivationTool stays null when the metadata has none, and IsValid then skips the
        // tool check.
        if (versionMeta.LicenseActivationTool != null)
        {
            LicenseActivationTool = new LicenseActivationToolDataModel(versionMeta.LicenseActivationTool);
        }
        // Licenses stays null when the metadata has no list, which IsValid and ToProductMetaData
        // treat as having no licenses. An empty metadata list yields an empty array instead.
        Licenses = versionMeta.Licenses?.Select(l => new LicenseDataModel(l)).ToArray();

        // read all categories of this product version
        foreach (CategoryMetadata categoryMetadata in versionMeta.Categories)
        {
            // Categories is a HashSet, so a category equal to one already added, by
            // CategoryDataModel's own equality, is not added again.
            var productCategory = new CategoryDataModel(this, categoryMetadata, providerMetadata);
            Categories.Add(productCategory);
        }

        // InstallParameters stays null when the metadata has no parameter list. Otherwise the data
        // models are passed through GetInstallParameters, and its result fills a new list.
        var installParameters = versionMeta.InstallParameters?.Select(p => new InstallParameterDataModel(p)).ToList();
        if (installParameters != null)
        {
            InstallParameters = new List<InstallParameterBase>(GetInstallParameters(installParameters));
        }
    }

    /// <summary>
    /// Constructor with product instance and version and tool information
    /// </summary>
    /// <param name="product"></param>
    /// <param name="version"></param>
    /// <param name="licenseActivationTool"></param>
    /// <param name="licenses"></param>
    public ProductVersionDataModel(
        ProductDataModel product,
        Version version,
        LicenseActivationToolDataModel licenseActivationTool = null,
        IEnumerable<LicenseDataModel> licenses = null)
        : base(product.Id, product.Name, product.InfoUrl, product.InstallInfoUrl, product)
    {
        // This constructor gives the node the product's Name rather than a version string. It
        // leaves the OS bounds, install parameters and publish date null and Categories empty.
        this.version = version;
        if (licenseActivationTool != null)
        {
            LicenseActivationTool = licenseActivationTool;
        }

        Licenses = licenses != null ? licenses.ToArray() : null;
    }

    public ProductVersionDataModel(ProductDataModel parent, ProductVersionDataModel src)
        : base(src.Id, src.Name, src.InfoUrl, src.InstallInfoUrl, parent)
    {
        // Licenses and InstallParameters are assigned by reference, so this copy shares the
        // source's array and list. Categories are not taken from src, and the new node hangs under
        // the given parent.
        version = src.Version;
        MinimumWinOSVersion = src.MinimumWinOSVersion;
        MaximumWinOSVersion = src.MaximumWinOSVersion;
        LicenseActivationTool = src.LicenseActivationTool;
        Licenses = src.Licenses;
        InstallParameters = src.InstallParameters;
        HasLightMode = src.HasLightMode;
        PublishDate = src.PublishDate;
    }

    public ProductVersionDataModel(ProductVersionDataModel src)
        : base(src)
    {
        // This is the same field copy as the parent-taking constructor, but here the base part is
        // built from src itself.
        version = src.Version;
        MinimumWinOSVersion = src.MinimumWinOSVersion;
        MaximumWinOSVersion = src.MaximumWinOSVersion;
        LicenseActivationTool = src.LicenseActivationTool;
        Licenses = src.Licenses;
        InstallParameters = src.InstallParameters;
        HasLightMode = src.HasLightMode;
        PublishDate = src.PublishDate;
    }

    /// <summary>
    /// This is null when Parent is not a ProductDataModel.
    /// </summary>
    public ProductDataModel Product => Parent as ProductDataModel;

    public Version Version => version;
    public Version MinimumWinOSVersion { get; }
        public Version MaximumWinOSVersion { get; }
        public bool HasLightMode { get; }
        public bool IsOutOfSupport { get; }
        public DateTimeDataModel PublishDate { get; }
        /// <summary>
        /// This is the flattened package list used by the state properties below. In IsInstalled,
        /// &amp;&amp; binds before ||, so a version counts as installed when a base package is
        /// installed, or when every package is optional or a prerequisite and at least one is
        /// installed. An empty version is not installed, because All is true but Any is false.
        /// </summary>
        public override IEnumerable<PackageDataModel> AllPackages => Categories.SelectMany(c => c.Packages);

        /// <summary>
        /// Indicates if one of the contained category packages is installed
        /// </summary>
        public bool IsInstalled => AllPackages.Any(p => p.IsBasePackage && p.IsInstalled) ||
                                   AllPackages.All(p => p.IsOptional || p.IsPrerequisite) &&
                                   AllPackages.Any(p => p.IsInstalled);

        public LicenseActivationToolDataModel LicenseActivationTool { get; }
        public HashSet<CategoryDataModel> Categories { get; } = new HashSet<CategoryDataModel>();
        public LicenseDataModel[] Licenses { get; }
        /// <summary>
        /// Unlike IsInstalled, this is true as soon as any package is installed, with no
        /// base-package or optional condition.
        /// </summary>
        public bool IsAnyPackageInstalled => AllPackages.Any(p => p.IsInstalled);
        public bool IsBasePackageDownloaded => AllPackages.Any(p => p.IsBasePackage && DataModelHelper.IsDownloaded(p));
        public List<InstallParameterBase> InstallParameters { get; }

        public override IEnumerable<ITreeNodeDataModel> Children => Categories;

        public override void AddChild(ITreeNodeDataModel child)
        {
            // Children of any other type are ignored without notice.
            if (child is CategoryDataModel category)
            {
                Categories.Add(category);
            }
        }

        /// <summary>
        /// Validates the data model structure
        /// </summary>
        /// <returns>Indicates if data object is valid</returns>
        public bool IsValid()
        {
            // check product version
            if (Version == null)
            {
                logger.Error($"Product version is null / not valid");
                return false;
            }
            if (Version == new Version("0.0.0.0"))
            {
                logger.Error($"Product version '{Version}' is not valid");
                return false;
            }

            // check license activation tool
            if (LicenseActivationTool?.IsValid() == false)
            {
                return false;
            }

            // check licenses
            if (Licenses != null)
            {
                foreach (LicenseDataModel license in Licenses)
                {
                    if (license.IsValid == false)
                    {
                        logger.Error($"Invalid license detected!");
                        return false;
                    }
                }
            }

            // verify the category collection
            HashSet<PackageDataModel> allPackages = new HashSet<PackageDataModel>();
            // allPackages spans all categories, so the same package placed in two categories fails
            // validation even though each category alone is valid.
            HashSet<CategoryDataModel> allCategories = new HashSet<CategoryDataModel>();
            foreach (CategoryDataModel category in this.Categories)
            {
                // Validation stops at the first failing check. A category's own IsValid runs
                // before its duplicate check.
                if (category.IsValid() == false)
                    return false;

                if (allCategories.Contains(category))
                {
                    logger.Error($"Detected model validation error (category '{category.Id}' is duplicate)!");
                    return false;
                }

                allCategories.Add(category);

                // verify the package collection
                foreach (PackageDataModel package in category.Packages)
                {
                    // Uses PackageDataModel's own equality; the log message reports both the id
                    // and the version of the repeated package.
                    if (allPackages.Contains(package))
                    {
                        var errorString = $"Detected model validation error (package '{package.Id}' ({package.Version}) is duplicated)!";
                        logger.Error(errorString);
                        return false;
                    }

                    allPackages.Add(package);
                }
            }

            // category and package validation is ok
            logger.Info($"Validated successfully product '{Id}:{Name}' (Packages: {AllPackages.Count()})!");

            return true;
        }

        /// <summary>
        /// Add a product category
        /// </summary>
        /// <param name="category"></param>
        public void AddCategory(CategoryDataModel category)
        {
            Categories.Add(category);
        }

        public void RemoveCategory(CategoryDataModel category)
        {
            Categories.Remove(category);
        }

        /// <summary>
        /// Create a metadata object from this instance
        /// </summary>
        /// <returns>Metadata instance</returns>
        public ProductMetadata ToProductMetaData()
        {
            // The product name and info URL come from the parent product, while every other field
            // comes from this version.
            ProductMetadata productMetadata = new ProductMetadata(
                Id, Product.BusinessUnit, Product.Name, Version, Parent.InfoUrl, InstallInfoUrl, MinimumWinOSVersion, MaximumWinOSVersion);

            // The constructor call above reads Product.BusinessUnit and Product.Name, so this
            // method requires Parent to be a ProductDataModel. The tool metadata is rebuilt from
            // its five fields.
            if (LicenseActivationTool != null)
            {
                productMetadata.LicenseActivationTool = new LicenseActivationToolMetadata(LicenseActivationTool.Name,
                            LicenseActivationTool.ExeFileName, LicenseActivationTool.UpgradeCode,
                            LicenseActivationTool.ProductCode, LicenseActivationTool.CommandLineParameters);
            }

            if (Licenses != null)
            {
                // A new list is created before adding, so the output holds exactly this version's
                // licenses. When Licenses is null, the metadata's license list is not assigned
                // here.
                productMetadata.Licenses = new List<LicenseMetadata>();
                foreach (LicenseDataModel license in Licenses)
                {
                    LicenseMetadata licenseMetadata = new LicenseMetadata(license.LicenseString, license.MinimumVersion, license.MaximumVersion);
                    productMetadata.AddLicense(licenseMetadata);
                }
            }

            if (InstallParameters != null)
            {
                productMetadata.InstallParameters = new List<InstallParameterMetadata>();
                // Each InstallParameterBase is mapped back to its InstallParameterDataModel, and
                // that parameter's existing InstallParameterMetadata is passed on.
                foreach (InstallParameterDataModel parameter in InstallParameters.Select(p => p.InstallParameterDataModel))
                {
                    var metadata = parameter.InstallParameterMetadata;
                    productMetadata.AddInstallParameter(metadata);
                }
            }

            // add all categories to the package database
            foreach (CategoryDataModel category in Categories)
            {
                // Category metadata is rebuilt from Id and Name alone, and then filled with the
                // category's packages.
                CategoryMetadata categoryMetadata = new CategoryMetadata(category.Id, category.Name);

                // add all packages to the package database
                foreach (PackageDataModel package in category.Packages)
                {
                    // Name is set on the clone, not on package.PackageMetadata, and it takes the
                    // data model's Name rather than the stored one.
                    PackageMetadata packageMetaData = package.PackageMetadata.Clone();
                    packageMetaData.Name = package.Name;
                    categoryMetadata.AddPackage(packageMetaData);
                }

                productMetadata.AddCategory(categoryMetadata);
            }

            return productMetadata;
        }

        #region overrides

        /// <summary>
        /// Get hash code over ids and version
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // This hash is consistent with Equals. For example, two entries with id "A" and
            // version 2.1 hash alike and compare equal, which the HashSet in
            // ProductDataModel.IsValid relies on to flag the second one.
            return HashCode.Combine(Id, version);
        }

        /// <summary>
        /// Compare against other instance based on id and version
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Version == uses System.Version's operator and compares values. Two nodes with the
            // same Id and both versions null count as equal.
            return obj is ProductVersionDataModel other && Id == other.Id && Version == other.Version;
        }

        public override string ToString() => $"{Name} {Version} (Categories: {Categories.Count})";

        #endregion
    }
