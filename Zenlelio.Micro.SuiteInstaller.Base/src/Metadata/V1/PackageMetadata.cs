/*
 * Describes one V1 package: identity, download and install details, exit codes and decision point
 * lists. Equality and hashing use Id and Version only. InstallCommandLineParameters records its
 * first non-empty value in InstallCommandLineParametersOriginal, so later rewrites of the
 * parameters can still be compared with the first one.
 */
using Zenlelio.Micro.SuiteInstaller.Base.Enums;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V1;

public class PackageMetadata
{
    private string installCommandLineParameters;

    public string Id { get; set; }

    public Version Version { get; set; }

    public string Description { get; set; }

    public string Publisher { get; set; }

    public string PublishDate { get; set; }
    public DateTime? FileDate { get; set; }
    public long? FileSize { get; set; }

    public PackageType PackageType { get; set; }

    public List<PrerequisiteMetadata> Prerequisites { get; } = [];

    public bool DefaultSelectionState { get; set; }

    public string DownloadUrl { get; set; }

    public string InfoUrl { get; set; }

    public string PackageInstallInfoUrl { get; set; }

    public List<DecisionPointMetadata> AndInstallationDecisionPoints { get; } = [];

    public List<DecisionPointMetadata> OrInstallationDecisionPoints { get; } = [];

    public string InstallWorkingDirectory { get; set; }
    public string InstallCommand { get; set; }

    public string InstallCommandLineParametersOriginal { get; private set; }

    public string ProgressLogFile { get; set; }
    public string InstallCommandLineParameters
    {
        get
        {
            return installCommandLineParameters;
        }
        // Example: setting "/q" then "/q /log" leaves Original as "/q"; if the first value is null
        // or empty, Original stays empty and the next non-empty value becomes it.
        set
        {
            installCommandLineParameters = value;

            if (string.IsNullOrEmpty(InstallCommandLineParametersOriginal))
            {
                InstallCommandLineParametersOriginal = value;
            }
        }
    }
    public string UninstallWorkingDirectory { get; set; }
    public string UninstallCommand { get; set; }
    public string UninstallCommandLineParameters { get; set; }

    /// <summary>
    /// No initializer, so these arrays are null until assigned.
    /// </summary>
    public int[] InstallSuccessExitCodes { get; set; }

    public int InstallRebootCode { get; set; }

    public int[] UninstallSuccessExitCodes { get; set; }

    public int UninstallRebootCode { get; set; }

    public List<string> RunningApplicationDetections { get; } = [];

    public bool IsDeprecated { get; set; }

    public string Language { get; set; }

    public bool InstallSuppressParameterLogging { get; set; }

    public override bool Equals(object obj)
    {
        // Version's == compares values, so two separately created 1.0 objects match, but 1.0 and
        // 1.0.0 do not, since the build part differs.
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
}
