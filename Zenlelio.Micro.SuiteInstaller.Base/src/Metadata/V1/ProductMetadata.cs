/*
 * A V1 product made of categories of packages, with optional localization resources. Equality and
 * hashing use Id and ProductVersion.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V1;

public class ProductMetadata
{
    public const string CurrentSchemaVersion = "1.0";

    /// <summary>
    /// Only stamps SchemaVersion; Categories stays null here, so AddCategory, GetPackages and
    /// ToString need it assigned first.
    /// </summary>
    public ProductMetadata()
    {
        SchemaVersion = CurrentSchemaVersion;
    }

    public ProductMetadata(string id, string businessUnit, string product, Version productVersion, string productInfoUrl)
        : this()
    {
        Id = id;
        BusinessUnit = businessUnit;
        Product = product;
        ProductVersion = productVersion;
        ProductInfoUrl = productInfoUrl;
        Categories = new List<CategoryMetadata>();
    }

    public string Id { get; set; }

    public string BusinessUnit { get; set; }

    public string Product { get; set; }

    public Version ProductVersion { get; set; }

    public string ProductInfoUrl { get; set; }

    /// <summary>
    /// Id "p" with ProductVersion 2.1 gives "p-2.1"; a null version gives "p-".
    /// </summary>
    public string LocalizationId => $"{Id}-{ProductVersion}";

    public string SchemaVersion { get; set; }

    public List<CategoryMetadata> Categories { get; set; }

    public List<ResourceMetadata> Resources { get; set; }

    public void AddCategory(CategoryMetadata category)
    {
        Categories.Add(category);
    }

    public void RemoveCategory(CategoryMetadata category)
    {
        // List.Remove uses CategoryMetadata.Equals, so this drops the first category with the same
        // Id, not necessarily this instance.
        Categories.Remove(category);
    }

    public IEnumerable<PackageMetadata> GetPackages()
    {
        // Lazy: flattens packages category by category, keeps duplicates and sees later changes to
        // the lists.
        return Categories.SelectMany(c => c.Packages);
    }

    public void AddResource(ResourceMetadata resourceMetadata)
    {
        // Created on first add, since no constructor sets it.
        Resources ??= [];
        Resources.Add(resourceMetadata);
    }

    public override bool Equals(object obj)
    {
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
        return $"{BusinessUnit} {Product} {ProductVersion} (Categories: {Categories.Count})";
    }
}
