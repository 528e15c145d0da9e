/*
 * Describes how to run one command: the executable, parameters, working directory, accepted exit
 * codes, reboot handling and logging flags. Both constructors start RequiresDownload and
 * UseShellExecute at true and RebootRequired at false, so values absent from the JSON keep those
 * defaults.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
#nullable enable

public class ExecutionMetadata
{

    public ExecutionMetadata(string command, string commandLineParameters = "", string workingDir = "" , bool rebootRequired = false, bool useShellExecute = true)
    {
        Command = command;
        CommandLineParameters = commandLineParameters;
        WorkingDirectory = workingDir;
        RequiresDownload = true;
        RebootRequired = rebootRequired;
        UseShellExecute = useShellExecute;
    }

    // ReSharper disable once UnusedMember.Global
    [JsonConstructor]
    public ExecutionMetadata()
    {
        RequiresDownload = true;
        RebootRequired = false;
        UseShellExecute = true;
    }

    public int SchemaVersion { get; set; } = 0;
    public string? WorkingDirectory { get; set; }
    public string? Command { get; set; }
    public string? CommandLineParameters { get; set; }
    public int[]? SuccessExitCodes { get; set; }
    public int RebootCode { get; set; }
    public bool SuppressParameterLogging { get; set; }
    public string? ProgressLogFile { get; set; }
    public string? ErrorMessageFileName { get; set; }
    /// <summary>
    /// Populate sets true on read when the property is absent, and the property is still written
    /// every time.
    /// </summary>
    [DefaultValue(true)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    public bool RequiresDownload { get; set; }
    [DefaultValue(false)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    public bool RebootRequired { get; set; }
    /// <summary>
    /// Ignore drops the property on write when it equals true; when it is absent on read, the
    /// constructor's true remains.
    /// </summary>
    [DefaultValue(true)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public  bool UseShellExecute { get; set; }
}
