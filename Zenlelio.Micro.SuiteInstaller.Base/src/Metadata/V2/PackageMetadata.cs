/*
 * Describes one V2 package, serialized through Newtonsoft attributes, while the parameterless
 * constructor carries the System.Text.Json attribute. Equality and hashing use Id and Version
 * only; Clone is shallow, so a clone shares its lists and nested objects with the original.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;

public class PackageMetadata
{
    [System.Text.Json.Serialization.JsonConstructor]
    public PackageMetadata()
    {
    }

    public PackageMetadata(string id, Version packageVersion)
    {
        Id = id;
        Version = packageVersion;
    }

    /// <summary>
    /// Version.TryParse: "1.2.3" gives 1.2.3, while "abc", null or a single number like "5" leaves
    /// Version null.
    /// </summary>
    public PackageMetadata(string id, string packageVersionString)
    {
        Version version = null;

        Id = id;
        Version.TryParse(packageVersionString, out version);
        Version = version;
    }

    [JsonProperty]
    public List<PrerequisiteMetadata> Prerequisites { get; set; } = new();

    /// <summary>
    /// No constructor sets this, so it is 0 unless assigned.
    /// </summary>
    public int SchemaVersion { get; set; }
    [JsonProperty]
    public string Id { get; set; }

    public string Name { get; set; }

    [JsonProperty]
    public Version Version { get; set; }

    public string Publisher { get; set; }

    public string PublishDate { get; set; }
    public DateTime? FileDate { get; set; }
    /// <summary>
    /// Not nullable, so a missing size reads as 0.
    /// </summary>
    public long FileSize { get; set; }
    public double? InstallSizeRatio { get; set; }
    public string MD5Hash { get; set; }

    /// <summary>
    /// Written as the member name, such as "Mandatory", not its number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public PackageType PackageType { get; set; }
    public bool DefaultSelectionState { get; set; }
    public string DownloadUrl { get; set; }

    public string InfoUrl { get; set; }

    public string PackageInstallInfoUrl { get; set; }

    /// <summary>
    /// Not null by default: starts as a collection built with LinkType.And.
    /// </summary>
    [JsonProperty]
    public DecisionPointCollectionMetadata InstallationDecisionPoint { get; set; }
        = new(LinkType.And);

    public string PostInstallationConfigurationPath { get; set; }

    /// <summary>
    /// With this setting Newtonsoft omits the property when it is null; an empty list is still
    /// written.
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    [DefaultValue(null)] // Don't add to package db, if only CreationFilter then it will be overwritten again...
    public List<UninstallPackageMetadata> UninstallPackages { get; set; }

    [JsonProperty]
    public List<string> RunningApplicationDetections { get; set; }
        = new();

    public bool IsDeprecated { get; set; }
    public string Language { get; set; }

    [JsonProperty]
    public string HardwareReportingToolPath { get; set; }

    [JsonProperty]
    public string HardwareReportingToolArguments { get; set; }

    /// <summary>
    /// Same rule: a null Licenses list is not written, a non-null one is.
    /// </summary>
    [DefaultValue(null)] // Don't add to package db, if only CreationFilter then it will be overwritten again...
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public List<LicenseMetadata> Licenses { get; set; }

    public ExecutionMetadata InstallData { get; set; } = new();

    public ExecutionMetadata UninstallData { get; set; } = new();

    public List<InstallParameterMetadata> InstallParameters { get; set; }
        = new();

    public override bool Equals(object obj)
    {
        return obj is PackageMetadata metadata &&
               Id == metadata.Id &&
               Version == metadata.Version;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Id, Version);
    }

    public override string ToString()
    {
        return $"{Id} ({Version})";
    }

    public PackageMetadata Clone()
    {
        // MemberwiseClone copies references, so adding to the clone's Prerequisites or editing its
        // InstallData changes the original too.
        return MemberwiseClone() as PackageMetadata;
    }
}
