/*
 * A named group of V1 packages; equality and hashing use Id alone, so lists and sets treat
 * categories with the same Id as one.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V1;

public class CategoryMetadata
{
    public CategoryMetadata(string id, string category)
    {
        Id = id;
        Name = category;
        Packages = [];
    }

    public string Id { get; set; }
    public string Name { get; set; }

    public string InfoUrl { get; set; }

    public List<PackageMetadata> Packages { get; set; }

    public override bool Equals(object obj)
    {
        // Name, InfoUrl and Packages are ignored: two categories with Id "a" are equal even with
        // different packages.
        return obj is CategoryMetadata other && Id == other.Id;
    }

    protected bool Equals(CategoryMetadata other)
    {
        return Id == other.Id;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Id);
    }

    public void AddPackage(PackageMetadata package)
    {
        Packages.Add(package);
    }

    public override string ToString()
    {
        return $"{Name} (Packages: {Packages.Count})";
    }
}
