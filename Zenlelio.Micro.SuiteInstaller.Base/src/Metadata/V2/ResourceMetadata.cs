/*
 * Holds V2 strings for one locale in a dictionary keyed by id; adding never replaces an existing
 * value.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
public class ResourceMetadata
{
    public ResourceMetadata()
    {
        Locale = "default";
        Strings = new Dictionary<string, string>();
    }

    public ResourceMetadata(string locale)
    {
        Locale = locale;
        Strings = new Dictionary<string, string>();
    }
    public int SchemaVersion { get; set; }
    public string Locale { get; set; }

    public Dictionary<string, string> Strings { get; }

    public void AddString(string id, string value)
    {
        // TryAdd keeps the first value for an id and ignores later ones; a null id throws
        // ArgumentNullException.
        _ = Strings.TryAdd(id, value);
    }

    public void AddResourceId(string id)
    {
        _ = Strings.TryAdd(id, string.Empty);
    }
}
