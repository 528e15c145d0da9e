using System;
using System.IO;
using log4net;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

/// <summary>
/// A task to copy a local file to its destination.
/// </summary>
public class CopyTask : TaskBase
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
    /// The source URI
    /// </summary>
    private readonly Uri sourceUri;

    /// <summary>
    /// The target path
    /// </summary>
    private readonly string targetPath;

    /// <summary>
    /// Initializes a new instance of the <see cref="CopyTask"/> class.
    /// </summary>
    public CopyTask(Uri sourceUri,
                    string targetPath)
        : base($"Copy of '{sourceUri}'")
    {
        fileSystem = ServiceLocator.GetInstance<IFileSystemEx>();
        this.sourceUri = sourceUri;
        this.targetPath = targetPath;
    }

    /// <summary>
    /// Gets the weight factor of the progress of this task.
    /// </summary>
    public override double Weight => 0.2;

    /// <summary>
    /// Execute the specific task oriented work. In case of exceptions/errors the task itself has to
    /// invoke the method <see cref="WorkUnitBase.ReportFailure"/>, which sets the status to <see cref="WorkUnitBase.Failed"/>.
    /// Use the <see cref="ReportProgress(string, string, double, double?, double)"/> to report progress of the work unit.
    /// </summary>
    protected override void Execute()
    {
        // Progress starts at zero before any check, so a failed copy still shows as started.
        ReportProgress("Starting", sourceUri.LocalPath, 0D);

        string source = sourceUri.LocalPath;
        string targetFileName = fileSystem.Path.GetFileName(targetPath);

        logger.Info($"Invoked copy of '{targetFileName}' ('{source}' --> '{targetPath}')...");

        if (!fileSystem.File.Exists(source))
        {
            string errorMessage = $"Copying of '{targetFileName}' failed. Source file '{source}' does not exist!";
            logger.Error(errorMessage);
            ReportFailure(errorMessage);
            return;
        }

        // The target folder is created first so the CreateNew stream below has a directory to
        // write into.
        string targetDir = fileSystem.Path.GetDirectoryName(targetPath);
        fileSystem.Directory.CreateDirectory(targetDir);

        // make sure the target does not exist
        fileSystem.DeleteFile(targetPath);

        try
        {
            // Both streams are disposed before the existence and size check below, so the size
            // read is the flushed length of the copy.
            using (Stream input = fileSystem.FileStream.New(source, FileMode.Open, FileAccess.Read))
            {
                long totalBytesToRead = input.Length;

                // CreateNew throws if the file is still there, so the delete above must run first
                // or every repeated copy fails.
                using (Stream output = fileSystem.FileStream.New(targetPath, FileMode.CreateNew, FileAccess.Write))
                {
                    long totalBytesRead = 0;
                    int readCount;
                    // Copies in 1 MiB chunks; a 5 MiB file gives five progress reports, at 1, 2,
                    // 3, 4 and 5 MiB of the total.
                    var buffer = new byte[1048576];
                    while ((readCount = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, readCount);
                        totalBytesRead += readCount;
                        ReportProgress(StringResources.DownloadDescription, targetFileName, totalBytesRead, totalBytesToRead);
                    }
                }
            }

            // Success is reported only when the target exists after the copy; otherwise the method
            // falls through to the failure below.
            if (fileSystem.File.Exists(targetPath))
            {
                long targetFileSize = fileSystem.FileInfo.New(targetPath).Length;
                string logMessage = $"Copied '{targetFileName}' successfully ({targetFileSize.Readable()}).";
                logger.Info(logMessage);
                ReportSuccess(logMessage);
                return;
            }
        }
        catch (Exception e)
        {
            TelemetryHelper.ReportException(e);
            logger.Error("Exception in 'CopyFile'", e);
        }

        // Reached after an exception or when the target is missing after the copy, so both cases
        // report the same failure.
        ReportFailure("Copying of '" + targetFileName + "' failed!");
    }
}
