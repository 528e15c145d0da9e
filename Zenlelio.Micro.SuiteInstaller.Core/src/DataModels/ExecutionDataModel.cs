/*
 * Wraps execution metadata for a package: command, parameters and exit handling, with environment
 * variables expanded each time a value is read. The working copy of the command line starts as
 * null, so reads fall back to the metadata, and ResetCommandLineParameters must seed that copy
 * before TryApplyParameterValue can change anything. Discovery scans the raw metadata parameters,
 * so it still finds variables after values have been substituted.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

public class ExecutionDataModel
{
    private readonly ExecutionMetadata metadata;
    /// <summary>
    /// Edited copy of the command line. It is null until reset; after that, CommandLineParameters
    /// reads it instead of the metadata.
    /// </summary>
    private string refinedCommandLineParams;
    private static readonly ILog logger = LoggerFactory.GetLogger();

    public ExecutionDataModel(ExecutionMetadata metadata)
    {
        this.metadata = metadata;
    }

    public string WorkingDirectory => metadata.WorkingDirectory;

    public string Command => PathExtension.ExpandEnvironmentVariables(metadata.Command);

    public string CommandLineParameters => PathExtension.ExpandEnvironmentVariables(refinedCommandLineParams ?? metadata.CommandLineParameters);
    public string ProgressLogFile => PathExtension.ExpandEnvironmentVariables(metadata.ProgressLogFile);

    public string ErrorMessageFileName => metadata.ErrorMessageFileName;

    public int[] SuccessExitCodes => metadata.SuccessExitCodes;
    public int RebootCode => metadata.RebootCode;
    public bool RebootRequired => metadata.RebootRequired;
    public bool SuppressParameterLogging => metadata.SuppressParameterLogging;
    public bool IsValid => !Command.IsNullOrEmpty();
    public bool HasRegistryPathIdentifier => PathHelper.HasRegistryPathIdentifier(Command);

    public bool UseShellExecute => metadata.UseShellExecute;

    public void ResetCommandLineParameters()
    {
        refinedCommandLineParams = metadata.CommandLineParameters;
    }

    /// <summary>
    /// Discovers references to user configurable parameters within this execution item.
    /// </summary>
    /// <returns>All found parameter variables which the user can edit as a collection.</returns>
    public List<InstallParameterBase> DiscoverUserConfigurableParameterVariables(IList<InstallParameterBase> installParameters)
    {
        var parameterUsages = new List<InstallParameterBase>();
        // Hidden parameters are never offered to the user, and matching is a plain substring test
        // on the $(Id)$ form.
        var enabledParameters = installParameters.Where(x => !x.InstallParameterDataModel.IsHidden);

        foreach(var param in enabledParameters)
        {
            if(metadata.CommandLineParameters?.Contains(param.InstallParameterDataModel.IdAsVariable) ?? false)
            {
                parameterUsages.Add(param);
            }
        }

        return parameterUsages;
    }

    /// <summary>
    /// Attempts to apply a value of an install parameter to the command line parameters.
    /// </summary>
    /// <param name="parameter">Parameter with a value.</param>
    public void TryApplyParameterValue(InstallParameterBase parameter)
    {
        // For example, with "/dir $(InstallDir)$" and the value C:\Program Files, the result is
        // /dir "C:\Program Files".
        var variableToReplace = parameter.InstallParameterDataModel.IdAsVariable;

        if(refinedCommandLineParams?.Contains(variableToReplace) == true)
        {
            if(string.IsNullOrEmpty(parameter.ValueAsString))
            {
                // Tokens are split on single spaces. A switch joined to its variable, such as
                // /log=$(Log)$, is removed together with it, while a switch in a separate token
                // stays. Replace then drops every occurrence of the matched token text.
                var splittedParams = refinedCommandLineParams.Split(' ');
                foreach(var param in splittedParams)
                {
                    if(param.Contains(variableToReplace))
                    {
                        // remove parameter switch and parameter variable, because parameter has no value
                        refinedCommandLineParams = refinedCommandLineParams.Replace(param, string.Empty);
                        break;
                    }
                }
            }
            else
            {
                var paramValue = FormatInstallParameterValue(parameter.ValueAsString);
                refinedCommandLineParams = refinedCommandLineParams.Replace(variableToReplace, paramValue);
            }
        }

    }

    public override string ToString() => $"{WorkingDirectory} {Command} {CommandLineParameters}";

    /// <summary>
    /// Only values containing a space are quoted. Outer quotes are trimmed first so an already
    /// quoted value is not quoted twice; values without spaces pass through unchanged.
    /// </summary>
    private string FormatInstallParameterValue(string value)
    {
        string result = value;
        if(result?.Contains(' ') == true)
        {
            // remove existing quotation in value
            result = result.Trim('\"');
            // surround value containing whitespace with quotations
            result = $"\"{result}\"";
        }

        return result;
    }
}
