/*
 * Names a required V2 package by id and optional version; both are init-only, fixed after
 * construction or deserialization.
 */
using System.Text.Json.Serialization;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
public class PrerequisiteMetadata
{
    /// <summary>
    /// Private, for System.Text.Json, which can still set init-only properties.
    /// </summary>
    [JsonConstructor]
    private PrerequisiteMetadata() { }

    public PrerequisiteMetadata(string id, Version version = null)
    {
        PackageId = id;
        PackageVersion = version;
    }

    public int SchemaVersion { get; set; }
    public string PackageId { get; init; }

    public Version PackageVersion { get; init; }

    public override string ToString()
    {
        return PackageId + " (" + PackageVersion?.ToString() + ")";
    }
}
