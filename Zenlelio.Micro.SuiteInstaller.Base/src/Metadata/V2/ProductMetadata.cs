/*
 * A V2 product: identity, minimum and maximum Windows versions, support state, license tool,
 * licenses, categories and install parameters. Licenses and InstallParameters are created on first
 * add, Categories only by the full constructor. Equality and hashing use Id and ProductVersion.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
public class ProductMetadata
{
    /// <summary>
    /// Newtonsoft's constructor; every list stays null until the JSON fills it.
    /// </summary>
    [JsonConstructor]
    private ProductMetadata()
    {
    }

    public ProductMetadata(string id, string businessUnit, string name, Version productVersion, string productInfoUrl,
         string productInstallInfoUrl, Version minimumWinOSVersion, Version maximumWinOSVersion)
        : this(id)
    {
        // Id is set by the chained constructor; Licenses and InstallParameters stay null here.
        BusinessUnit = businessUnit;
        Name = name;
        ProductVersion = productVersion;
        ProductInfoUrl = productInfoUrl;
        ProductInstallInfoUrl = productInstallInfoUrl;
        MinimumWinOSVersion = minimumWinOSVersion;
        MaximumWinOSVersion = maximumWinOSVersion;
        Categories = new();
    }

    /// <summary>
    /// Sets only Id; Categories stays null, so AddCategory, GetPackages and ToString need it
    /// assigned first.
    /// </summary>
    public ProductMetadata(string id)
    {
        Id = id;
    }

    public int SchemaVersion { get; set; }
    public string Id { get; set; }

    public string Name { get; set; }

    public Version ProductVersion { get; set; }

    public string BusinessUnit { get; set; }

    public string ProductInfoUrl { get; set; }

    public string ProductInstallInfoUrl { get; set; }

    public Version MinimumWinOSVersion { get; set; }

    public Version MaximumWinOSVersion { get; set; }

    public bool HasLightMode { get; set; }

    /// <summary>
    /// Populate: when the JSON lacks this property, Newtonsoft sets the DefaultValue, false.
    /// </summary>
    [DefaultValue(false)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    public bool IsOutOfSupport { get; set; }

    /// <summary>
    /// Likewise a missing PublishDate becomes "" rather than null.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    public string PublishDate { get; set; }

    public LicenseActivationToolMetadata LicenseActivationTool { get; set; }

    public List<LicenseMetadata> Licenses { get; set; }

    public List<CategoryMetadata> Categories { get; set; }

    public List<InstallParameterMetadata> InstallParameters { get; set; }

    public void AddLicense(LicenseMetadata license)
    {
        if (Licenses == null)
        {
            Licenses = new List<LicenseMetadata>();
        }

        Licenses.Add(license);
    }

    public void RemoveLicense(LicenseMetadata license)
    {
        // No-op when the list is null. LicenseMetadata does not override Equals, so only the same
        // instance is removed, not an equal-looking copy.
        Licenses?.Remove(license);
    }

    public void AddCategory(CategoryMetadata category)
    {
        Categories.Add(category);
    }

    public void AddInstallParameter(InstallParameterMetadata installParameter)
    {
        if (InstallParameters == null)
            InstallParameters = new List<InstallParameterMetadata>();
        InstallParameters.Add(installParameter);
    }

    public void RemoveCategory(CategoryMetadata category)
    {
        Categories.Remove(category);
    }

    public IEnumerable<PackageMetadata> GetPackages()
    {
        // Lazy flattening in category order; duplicates are kept.
        return Categories.SelectMany(c => c.Packages);
    }

    public override bool Equals(object obj)
    {
        // Version 2.0 and 2.0.0 differ here, since Version compares the unset build part too.
        return obj is ProductMetadata metadata &&
               Id == metadata.Id &&
               ProductVersion == metadata.ProductVersion;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Id, ProductVersion);
    }

    public override string ToString()
    {
        return $"{BusinessUnit} {Name} {ProductVersion} (Categories: {Categories.Count})";
    }
}
