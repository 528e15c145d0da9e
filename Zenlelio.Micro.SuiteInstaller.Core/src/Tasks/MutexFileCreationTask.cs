using System;
using log4net;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

/// <summary>
/// A task for creating a download mutex file when the download succeeded.
/// </summary>
public class MutexFileCreationTask : TaskBase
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
    /// The job description
    /// </summary>
    private readonly string jobDescription;

    /// <summary>
    /// The mutex file path
    /// </summary>
    private readonly string mutexFilePath;

    /// <summary>
    /// The target path
    /// </summary>
    private readonly string targetPath;

    /// <summary>
    /// if set to true the hash will be written for the targetPath file.
    /// </summary>
    private readonly bool writeHash;

    /// <summary>
    /// Initializes a new instance of the <see cref="MutexFileCreationTask"/> class.
    /// </summary>
    /// <param name="targetPath">The target path.</param>
    public MutexFileCreationTask(string jobDescription, string targetPath, bool writeHash)
        : base("Mutex file creation for '" + jobDescription + "'")
    {
        fileSystem = ServiceLocator.GetInstance<IFileSystemEx>();

        this.jobDescription = jobDescription;
        this.targetPath = targetPath;
        this.writeHash = writeHash;

        try
        {
            // Uses the same marker path rule as the verification task, so "a/b.msi" gives
            // "a/b.downloadMutex".
            mutexFilePath = fileSystem.Path.ChangeExtension(this.targetPath, ".downloadMutex");
            fileSystem.Directory.CreateDirectory(fileSystem.Path.GetDirectoryName(mutexFilePath));
            // Any old marker is removed when the task is built, so a later failure leaves no
            // marker to claim success.
            fileSystem.DeleteFile(mutexFilePath);
        }
        catch (Exception e)
        {
            TelemetryHelper.ReportException(e);
            logger.Error("Exception occurred when creating the MutexFileCreationTask", e);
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
    /// Use the <see cref="ReportProgress(string, string, double, double?, double)"/> to report progress of the work unit.
    /// </summary>
    protected override void Execute()
    {
        string targetFileName = fileSystem.Path.GetFileName(targetPath);
        try
        {
            // A marker is written only when the target exists; otherwise the task fails and leaves
            // no marker.
            if (fileSystem.File.Exists(targetPath))
            {
                var executionDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                var fileSize = fileSystem.FileInfo.New(targetPath).Length;

                string mutexFileContent = $"[{executionDate}] Executed successfully '{jobDescription}'! (Target: '{targetPath}', {fileSize.Readable()})";

                if (writeHash)
                {
                    // The SHA-256 hash goes on a second line after the summary line.
                    var hash = fileSystem.GetSHA256Hash(targetPath);
                    mutexFileContent += Environment.NewLine + hash;
                }

                fileSystem.File.WriteAllText(mutexFilePath, mutexFileContent);
                logger.Info("Created mutex file for '" + targetFileName + "' successfully.");
                ReportSuccess(string.Empty);
            }
            else
            {
                string errorMessage = "Creation of download mutex for '" + targetFileName + "' failed. File does not exist!";
                logger.Error(errorMessage);
                ReportFailure(errorMessage);
            }
        }
        catch (Exception e)
        {
            TelemetryHelper.ReportException(e);
            logger.Error("Exception when writing mutex file for '" + targetFileName + "'", e);
            string errorMessage = "Creation of download mutex for '" + targetFileName + "' failed. Exception occurred on invoke!";
            ReportFailure(errorMessage);
        }
    }
}
