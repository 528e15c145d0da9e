/*
 * A V2 license string with a minimum and an optional maximum version.
 */
using Newtonsoft.Json;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
public class LicenseMetadata
{
    public const int CurrentSchemaVersion = 1;
    /// <summary>
    /// Used by Newtonsoft; leaves SchemaVersion at 0 unless the JSON sets it, while the public
    /// constructor stamps 1.
    /// </summary>
    [JsonConstructor]
    internal LicenseMetadata()
    { }

    public LicenseMetadata(string licenseString, Version minimumVersion, Version maximumVersion = null)
    {
        SchemaVersion = CurrentSchemaVersion;
        LicenseString = licenseString;
        MinimumVersion = minimumVersion;
        MaximumVersion = maximumVersion;
    }

    public int SchemaVersion { get; set; }
    public string LicenseString { get; set; }
    public Version MinimumVersion { get; set; }
    public Version MaximumVersion { get; set; }

    public override string ToString()
    {
        // MaximumVersion is left out; "abc" with minimum 2.0 gives "abc,2.0", and a null minimum
        // gives "abc,Any".
        return LicenseString + "," + (MinimumVersion?.ToString() ?? "Any");
    }
}
