using System;
using log4net;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

/// <summary>
/// A checks if a deployed target has a download mutex file associated with it to verify it is valid.
/// </summary>
public class DownloadVerificationTask : TaskBase
{
    /// <summary>
    /// The logger for the class
    /// </summary>
    private static readonly ILog logger = LoggerFactory.GetLogger();

    /// <summary>
    /// The file system
    /// </summary>
    private readonly IFileSystemEx fileSystem;

    /// <summary>
    /// The mutex file path
    /// </summary>
    private readonly string mutexFilePath;

    /// <summary>
    /// The target path
    /// </summary>
    private readonly string targetPath;

    /// <summary>
    /// Initializes a new instance of the <see cref="DownloadVerificationTask"/> class.
    /// </summary>
    /// <param name="targetPath">The target path.</param>
    public DownloadVerificationTask(string targetPath)
        : base("Deployment verification for '" + targetPath + "'")
    {
        fileSystem = ServiceLocator.GetInstance<IFileSystemEx>();
        this.targetPath = targetPath;

        try
        {
            // The marker file has the target's name with the extension replaced, so "a/b.msi"
            // gives "a/b.downloadMutex".
            mutexFilePath = fileSystem.Path.ChangeExtension(this.targetPath, ".downloadMutex");
        }
        catch (Exception e)
        {
            TelemetryHelper.ReportException(e);
            logger.Error("Exception occurred when creating the DownloadVerificationTask", e);
            // A failure here is reported from the constructor, before Execute runs.
            ReportFailure(e.Message);
        }
    }

    /// <summary>
    /// Gets the weight factor of the progress of this task.
    /// </summary>
    public override double Weight => 0.01;

    /// <summary>
    /// Execute the specific task oriented work. In case of exceptions/errors the task itself has to
    /// invoke the method <see cref="WorkUnitBase.ReportFailure"/>, which sets the status to <see cref="WorkUnitBase.Failed"/>.
    /// Use the <see cref="WorkUnitBase.ReportProgress(string, string, double)"/> to report progress of the work unit.
    /// </summary>
    protected override void Execute()
    {
        try
        {
            // Progress is reported as a fraction of one: zero now, one only when the download is
            // valid.
            ReportProgress(string.Empty, string.Empty, 0, 1);

            string validationMessage;
            bool success;

            if (DownloadHelper.IsDownloadValid(mutexFilePath, false))
            {
                validationMessage = "Downloaded files in '" + targetPath + "' are valid.";
                success = true;
            }
            else
            {
                validationMessage = "Hash does not match for '" + targetPath + "'.";
                success = false;
            }

            logger.Info(validationMessage);
            string downloadFolder = fileSystem.Path.GetDirectoryName(mutexFilePath);

            if (success)
            {
                ReportProgress(string.Empty, string.Empty, 1, 1);
            }
            else if (fileSystem.Directory.Exists(downloadFolder))
            {
                // When the check fails, the whole folder holding the marker is deleted
                // recursively, so the files are downloaded again from scratch.
                fileSystem.Directory.Delete(downloadFolder, true);
            }

            // Both outcomes report success; the check result goes out as the return value, and
            // failure is reported only on an exception.
            ReportSuccess(validationMessage, result: success);
        }
        catch (Exception e)
        {
            TelemetryHelper.ReportException(e);
            logger.Error("Exception when verifying downloaded files for '" + targetPath + "'" , e);
            string errorMessage = "Verification of '" + targetPath + "' failed. Exception occurred on invoke!";
            ReportFailure(errorMessage);
        }
    }
}
