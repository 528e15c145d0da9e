/*
 * An uninstall entry naming a V2 package, with a version, a comparison operation and whether a
 * reboot is required; the private constructor serves Newtonsoft.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
public class UninstallPackageMetadata
{
    [JsonConstructor]
    private UninstallPackageMetadata()
    { }

    public UninstallPackageMetadata(string id, UninstallOperation operation, Version version, bool rebootRequired)
    {
        PackageId = id;
        PackageVersion = version;
        RebootRequired = rebootRequired;
        Operation = operation;
    }

    public string PackageId { get; set; }
    public Version PackageVersion { get; set; }

    /// <summary>
    /// Written by name, such as "LowerEqual", rather than number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public UninstallOperation Operation { get; set; }

    public bool RebootRequired { get; set; }

    public override string ToString()
    {
        // Operation and RebootRequired are left out of this text.
        return PackageId + " (" + PackageVersion?.ToString() + ")";
    }
}
