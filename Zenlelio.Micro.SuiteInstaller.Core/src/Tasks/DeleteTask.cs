using System;
using log4net;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

/// <summary>
/// A task to delete a folder.
/// </summary>
public class DeleteTask : TaskBase
{
    /// <summary>
    /// The logger for the class
    /// </summary>
    private static readonly ILog logger = LoggerFactory.GetLogger();

    /// <summary>
    /// The target path
    /// </summary>
    private readonly string targetPath;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeleteTask"/> class.
    /// </summary>
    /// <param name="targetPath">The target path.</param>
    public DeleteTask(string targetPath)
        : base($"Delete of '{targetPath}'")
    {
        this.targetPath = targetPath;
    }

    /// <summary>
    /// Gets the weight factor of the progress of this task.
    /// </summary>
    public override double Weight => 0.1;

    /// <summary>
    /// Execute the specific task oriented work. In case of exceptions/errors the task itself has to
    /// invoke the method <see cref="WorkUnitBase.ReportFailure"/>, which sets the status to <see cref="WorkUnitBase.Failed"/>.
    /// Use the <see cref="WorkUnitBase.ReportProgress(string, string, double)"/> to report progress of the work unit.
    /// </summary>
    protected override void Execute()
    {
        logger.Info("Execute delete of '" + targetPath + "'");
        ReportProgress("Starting", targetPath, 0D);
        try
        {
            var fileSystem = ServiceLocator.GetInstance<IFileSystemEx>();
            string message;

            // A missing folder is not an error: the task still reports full progress and success.
            if (fileSystem.Directory.Exists(targetPath))
            {
                // Deletes recursively, so everything under the folder is removed together with it.
                fileSystem.Directory.Delete(targetPath, true);
                message = "Deleted '" + targetPath + "' successfully.";
            }
            else
            {
                message = "Path '" + targetPath + "' doesn't exist; nothing to delete.";
            }

            logger.Info(message);
            ReportProgress(message, targetPath, 1D);
            ReportSuccess(message);
            return;
        }
        catch (Exception e)
        {
            TelemetryHelper.ReportException(e);
            logger.Error("Exception in 'DeleteFile'", e);
        }

        // Only reached after an exception, since the try block always returns on success.
        ReportFailure("Deleting '" + targetPath + "' failed!");
    }
}
