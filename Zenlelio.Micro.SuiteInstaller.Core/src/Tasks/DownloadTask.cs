using System;
using log4net;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DownloadService;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

/// <summary>
/// A task for downloading files.
/// </summary>
public class DownloadTask : TaskBase, IDisposable
{
    /// <summary>
    /// The logger for the class
    /// </summary>
    private static readonly ILog logger = LoggerFactory.GetLogger();

    /// <summary>
    /// The download service
    /// </summary>
    private readonly IDownloadService downloadService;

    /// <summary>
    /// The file system.
    /// </summary>
    private readonly IFileSystemEx fileSystem;

    /// <summary>
    /// The source path of the downloaded artifact (local or remote)
    /// </summary>
    private readonly Uri sourceUri;

    /// <summary>
    /// The target directory of the downloaded artifact
    /// </summary>
    private readonly string targetDirectory;

    /// <summary>
    /// The target file name of the downloaded artifact
    /// </summary>
    private readonly string targetFileName;

    /// <summary>
    /// The target file path of the downloaded artifact
    /// </summary>
    private readonly string targetFilePath;

    /// <summary>
    /// The download purpose
    /// </summary>
    private readonly string downloadPurpose;

    /// <summary>
    /// The md5 hash
    /// </summary>
    private readonly string md5Hash;

    /// <summary>
    /// The download file size
    /// </summary>
    private readonly long fileSize;

    /// <summary>
    /// The download identifier.
    /// </summary>
    private Guid downloadId;

    /// <summary>
    /// Initializes a new instance of the <see cref="DownloadTask"/> class.
    /// </summary>
    /// <param name="sourceUri">The source.</param>
    /// <param name="targetPath">The target path.</param>
    public DownloadTask(Uri sourceUri, string targetPath, long fileSize, string md5Hash, string downloadPurpose)
        : base($"Download of '{sourceUri}'")
    {
        fileSystem = ServiceLocator.GetInstance<IFileSystemEx>();
        downloadService = ServiceLocator.GetInstance<IDownloadService>();
        // The handlers are attached in the constructor and stay attached until Dispose, so the
        // download service keeps this task alive until it is disposed.
        downloadService.TaskCompleted += DownloadServiceOnTaskCompleted;
        downloadService.TaskProgress += DownloadServiceOnTaskProgress;

        this.sourceUri = sourceUri;
        this.targetFilePath = targetPath;
        this.fileSize = fileSize;
        this.md5Hash = md5Hash;
        this.downloadPurpose = downloadPurpose;

        targetFileName = targetFilePath.GetFileName();
        targetDirectory = targetFilePath.GetDirectoryName();
    }

    /// <summary>
    /// Gets the weight factor of the progress of this task.
    /// </summary>
    public override double Weight => 1;

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        downloadService.TaskCompleted -= DownloadServiceOnTaskCompleted;
        downloadService.TaskProgress -= DownloadServiceOnTaskProgress;
    }

    /// <summary>
    /// Execute the specific task oriented work. In case of exceptions/errors the task itself has to
    /// invoke the method <see cref="WorkUnitBase.ReportFailure"/>, which sets the status to <see cref="WorkUnitBase.Failed"/>.
    /// Use the <see cref="WorkUnitBase.ReportProgress(string, string, double)"/> to report progress of the work unit.
    /// </summary>
    protected override void Execute()
    {
        ReportInvoke();
        TelemetryHelper.ReportStartDownload(sourceUri);
        try
        {
            // The target folder must exist and any old file must be gone before the download is
            // queued, so a partial or stale file is never taken for the result.
            fileSystem.Directory.CreateDirectory(targetDirectory);

            // make sure the target does not exist
            fileSystem.DeleteFile(targetFilePath);

            // Execute returns once the download is queued; success or failure is reported later
            // from the completion handler.
            downloadId = downloadService.EnqueueDownload(sourceUri, targetFilePath, fileSize, md5Hash, downloadPurpose);
        }
        catch (DownloadServiceException e)
        {
            logger.Error("Exception occurred when invoking download task " + Description, e);
            // Service errors already carry a readable message, so it is passed on as is and no
            // telemetry is sent for them.
            ReportFailure(e.Message);
        }
        catch (Exception e)
        {
            TelemetryHelper.ReportException(e);
            logger.Error("Exception occurred when invoking download task " + Description, e);
            string errorMessage = "Download of '" + targetFileName + "' failed. Exception occurred on invoke!";
            ReportFailure(errorMessage);
        }
    }

    /// <summary>
    /// Downloads the service on download task progress.
    /// </summary>
    private void DownloadServiceOnTaskProgress(object sender, IDownloadServiceTask task)
    {
        // The service raises events for every queued download, so only those matching this task's
        // id are handled. Before queueing, the id is the empty Guid.
        if (downloadId == task.Id)
        {
            ReportProgress(StringResources.DownloadDescription, targetFileName, task.TotalDone, task.TotalSize, task.SessionStartSize);
        }
    }

    /// <summary>
    /// Downloads the service on download task completed.
    /// </summary>
    private void DownloadServiceOnTaskCompleted(object sender, IDownloadServiceTask task)
    {
        if (downloadId == task.Id)
        {
            if (task.DownloadResult == DownloadResult.OK)
            {
                string logMessage = $"Downloaded '{targetFileName}' successfully ({task.TotalDone.Readable()}).";
                logger.Info(logMessage);
                ReportSuccess(logMessage);
                TelemetryHelper.ReportDownloadFinished(sourceUri, task.Duration, true, downloadPurpose, fileSize);
            }
            else
            {
                // A negative status code means the download failed with an exception, so its
                // message is shown; otherwise the result name is used.
                string downloadResult = task.StatusCode < 0 ? task.LastException.Message : task.DownloadResult.ToString();
                // A positive status code is added to the message; zero adds nothing, so the result
                // reads like "Failed - Status 404".
                if (task.StatusCode > 0)
                {
                    downloadResult += $" - Status {task.StatusCode}";
                }

                string logMessage = $"Download of '{targetFileName}' failed.\n{downloadResult}!";
                logger.Error(logMessage);
                ReportFailure(logMessage);
                TelemetryHelper.ReportDownloadFinished(sourceUri, task.Duration, false, downloadPurpose, fileSize);
            }
        }
    }
}
