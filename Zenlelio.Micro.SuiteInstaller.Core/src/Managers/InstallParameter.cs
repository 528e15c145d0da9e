/*
 * Holds one install parameter: an identifier, an untyped value, and a schema version that stays
 * zero unless set.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Managers;

public class InstallParameter
{
    public InstallParameter(string id, object value)
    {
        Id = id;
        Value = value;
    }

    public int SchemaVersion { get; set; }

    public string Id { get; set; }

    public object Value { get; set; }
}
