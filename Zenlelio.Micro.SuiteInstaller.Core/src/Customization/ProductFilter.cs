namespace Zenlelio.Micro.SuiteInstaller.Core.Customization;

/// <summary>
/// One entry of ProductFilters in zmiconfig.json; Id selects the product, VersionFilter its
/// versions.
/// </summary>
public class ProductFilter
{
    public ProductFilter(string id, string versionFilterString)
    {
        Id = id;
        // Empty or null text means all versions.
        VersionFilter = ProductVersionFilter.ToProductVersionFilter(versionFilterString);
    }

    public ProductFilter()
    {
    }

    public string Id { get; set; }
    public ProductVersionFilter VersionFilter { get; set; }

    /// <summary>
    /// Name is not used by installer logic, but makes the zmiconfig.json more human readable
    /// </summary>
    public string Name { get; set; }
}
