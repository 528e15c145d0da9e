using Newtonsoft.Json;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;

/// <summary>
/// Metadata describing a license activation tool.
/// A license activation tool can activate a license for a product if it is started after product installation.
/// Optionally a command line parameter for exe specifying the installation directory
/// </summary>
public class LicenseActivationToolMetadata
{
    /// <summary>
    /// Lets the JSON reader create the object without any constructor arguments.
    /// </summary>
    [JsonConstructor]
    internal LicenseActivationToolMetadata() { }
    public LicenseActivationToolMetadata(string name, string exeFileName, string? upgradeCode = null, string? productCode = null, string? commandLineParameters = null)
    {
        Name = name;
        ExeFileName = exeFileName;
        UpgradeCode = upgradeCode;
        ProductCode = productCode;
        CommandLineParameters = commandLineParameters;
    }
    public int SchemaVersion { get; set; }
    #nullable enable
    public string? Name { get; set; }
    public string? ExeFileName { get; set; }
    public string? UpgradeCode { get; set; }
    public string? ProductCode { get; set; }
    public string? CommandLineParameters { get; set; }
    #nullable disable
    
    /// <summary>
    /// Shows the tool name with its executable, for logs and debugging.
    /// </summary>
    public override string ToString() => $"{Name} ({ExeFileName})";
}
