/*
 * Describes a category of packages. Two categories count as equal when their Id matches, whatever
 * their names or packages, and the hash uses the same Id so that sets and dictionaries agree with
 * Equals.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
#nullable enable

public class CategoryMetadata
{
    public CategoryMetadata(string id, string category)
    {
        this.Id = id;
        this.Name = category;
        // The list is created here and exposed get-only, so callers add to it through AddPackage
        // or the list itself.
        this.Packages = new List<PackageMetadata>();
    }

    public string Id { get; init; }
    public int SchemaVersion { get; set; } = 0;
    public string Name { get; init; }
    public string? InfoUrl { get; init; }
    public string? CategoryInstallInfoUrl { get; init; }
    public List<PackageMetadata> Packages { get; }

    public override bool Equals(object? obj)
    {
        return obj is CategoryMetadata other && this.Id == other.Id;
    }

    protected bool Equals(CategoryMetadata other)
    {
        return this.Id == other.Id;
    }

    public override int GetHashCode()
    {
        return System.HashCode.Combine(this.Id);
    }

    public void AddPackage(PackageMetadata package)
    {
        this.Packages.Add(package);
    }

    public override string ToString()
    {
        // Example: "Tools (Packages: 3)".
        return $"{Name} (Packages: {Packages.Count})";
    }
}
