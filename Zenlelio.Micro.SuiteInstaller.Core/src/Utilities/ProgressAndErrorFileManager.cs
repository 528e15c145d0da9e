using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities;

/// <summary>
///   Manages the creating and reading of progress and error files
/// </summary>
internal static class ProgressAndErrorFileManager
{
    /// <summary>
    ///   Normalize the path of a progress or error file. This function will normalize both
    ///   path and relative file paths.
    /// </summary>
    /// <param name="dir">Directory to be used when filePath is a relative path</param>
    /// <param name="filePath">File path to normalize</param>
    /// <returns>The normalized representation of filePath or null if none provided</returns>
    public static string? NormalizeFilePath(string dir, string? filePath)
    {
        // Null or empty input yields null rather than a path.
        if (filePath.HasContent())
        {
            if (filePath.IsPathRooted())
            {
                // Rooted paths are returned unchanged and dir is ignored.
                return filePath;
            }

            return PathExtension.JoinPath(dir, filePath);
        }

        return null;
    }

    /// <summary>
    ///   Normalize the log file path assuming that the relative paths are to be
    ///   taken from the common log folder.
    /// </summary>
    /// <param name="fileName">File path (might be relative) to normalize</param>
    /// <returns>The normalized file path</returns>
    public static string? NormalizeLogFolderFilePath(string? fileName)
    {
        // Relative names resolve under %ProgramData%\Zenlelio\Logging, expanded at call time.
        return NormalizeFilePath(Environment.ExpandEnvironmentVariables(@"%ProgramData%\Zenlelio\Logging"), fileName);
    }

    public static string? GetFileContent(string fileName, IFileSystemEx fileSystem)
    {
        var path = NormalizeLogFolderFilePath(fileName);

        // A missing file returns null instead of throwing; the path passed on is non-null whenever
        // fileName has content.
        if (!fileSystem.File.Exists(path!))
        {
            return null;
        }

        return fileSystem.File.ReadAllText(path!);
    }
}
