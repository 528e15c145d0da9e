using System;
using log4net;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

/// <summary>
/// A base class for execution of a program or process.
/// </summary>
public abstract class ExecutionTask : TaskBase
{
    /// <summary>
    /// The logger for the class
    /// </summary>
    private static readonly ILog logger = LoggerFactory.GetLogger();

    /// <summary>
    /// Initializes a new instance of the <see cref="ExecutionTask"/> class.
    /// </summary>
    /// <param name="description">The description.</param>
    protected ExecutionTask(string description)
        : base(description)
    {
        FileSystem = ServiceLocator.GetInstance<IFileSystemEx>();
    }

    /// <summary>
    /// Gets the file system.
    /// </summary>
    protected IFileSystemEx FileSystem { get; }

    /// <summary>
    /// Resolves any wildcards in the tested filename in the given directory.
    /// </summary>
    /// <param name="wildcard">The wilcard.</param>
    /// <param name="directory">The installer directory.</param>
    protected string ResolveWildcards(string wildcard, string directory)
    {
        // Only names holding '?' or '*' are looked up; any other name is returned unchanged
        // without touching the disk.
        if (wildcard.IndexOfAny(new[] { '?', '*' }) > -1)
        {
            try
            {
                // When several files match, the first one that GetFiles returns is used.
                string[] matchingFiles = FileSystem.Directory.GetFiles(directory, wildcard);
                if (matchingFiles.Length != 0)
                {
                    string fileNameWithWildCardsResolved = matchingFiles[0].GetFileName();
                    logger.Info("Wildcard filename " + wildcard + " resolved to " + fileNameWithWildCardsResolved);
                    return fileNameWithWildCardsResolved;
                }
            }
            catch (Exception e)
            {
                // A lookup error is only logged, and the unresolved pattern is returned as the
                // name.
                logger.Error("Exception when resolving wildcards " + wildcard + " in folder " + directory, e);
            }
        }

        // Also returned when nothing matches, so the caller gets the pattern itself as the file
        // name.
        return wildcard;
    }

    /// <summary>
    /// Gets the content of a file.
    /// </summary>
    protected string GetFileContent(string fileName)
    {
        return ProgressAndErrorFileManager.GetFileContent(fileName, FileSystem);
    }

    /// <summary>
    /// Normalizes the file path.
    /// </summary>
    /// <param name="dir">The dir.</param>
    /// <param name="filePath">The file path.</param>
    /// <returns></returns>
    protected string NormalizeFilePath(string dir, string filePath)
    {
        return ProgressAndErrorFileManager.NormalizeFilePath(dir, filePath);
    }

    /// <summary>
    /// Deletes the specified file.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    protected void DeleteFile(string fileName)
    {
        string filePath = ProgressAndErrorFileManager.NormalizeLogFolderFilePath(fileName);

        // No delete is tried when the path comes back empty.
        if (filePath.HasContent())
        {
            FileSystem.DeleteFile(filePath);
        }
    }
}
