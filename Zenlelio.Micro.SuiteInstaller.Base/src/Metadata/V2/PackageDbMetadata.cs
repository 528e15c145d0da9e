/*
 * Root of the V2 package database: products, per-locale string resources and generation details.
 * AddResources merges resources into Resources by locale instead of appending them.
 */
using System.Text.Json.Serialization;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
public class PackageDbMetadata
{
    public const int CurrentSchemaVersion = 21;

    [JsonConstructor]
    public PackageDbMetadata()
    {
        // Both constructors stamp 21, the product one by chaining here.
        SchemaVersion = CurrentSchemaVersion;
    }

    public PackageDbMetadata(ProductMetadata product) : this()
    {
        Products.Add(product);
    }

    public int SchemaVersion { get; set; }

    public List<ProductMetadata> Products { get; set; } = new();

    public List<ResourceMetadata> Resources { get; set; } = new();

    public string FileVersion { get; set; }

    public string GeneratedVersion { get; set; }

    public DateTime GenerationTime { get; set; }

    public void AddResources(IEnumerable<ResourceMetadata> resources)
    {
        foreach (var resourceMetadata in resources)
        {
            AddResourceMetadata(resourceMetadata);
        }
    }

    public void AddResourceMetadata(ResourceMetadata resource)
    {
        // Locale match is exact and case-sensitive. A new locale gets a copy, so the caller's
        // object is not stored. Strings go through AddString, whose TryAdd keeps the first value:
        // merging "a"="y","b"="z" into a locale holding "a"="x" gives a=x, b=z.
        var existingMetadata = Resources.FirstOrDefault(r => r.Locale == resource.Locale);
        if (existingMetadata == null)
        {
            existingMetadata = new ResourceMetadata(resource.Locale);
            Resources.Add(existingMetadata);
        }

        foreach (var resourceString in resource.Strings)
        {
            existingMetadata.AddString(resourceString.Key, resourceString.Value);
        }
    }
}
