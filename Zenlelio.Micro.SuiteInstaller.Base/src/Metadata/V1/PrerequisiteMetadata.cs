/*
 * Names a required V1 package by id and an optional version.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V1;

public class PrerequisiteMetadata
{
    public PrerequisiteMetadata(string id, Version version = null)
    {
        PackageId = id;
        PackageVersion = version;
    }

    public string PackageId { get; set; }

    public Version PackageVersion { get; set; }

    public override string ToString()
    {
        // A null version prints as "Id ()".
        return PackageId + " (" + PackageVersion?.ToString() + ")";
    }
}
