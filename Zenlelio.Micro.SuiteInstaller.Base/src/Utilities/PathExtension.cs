using System;
using System.IO;
using System.Linq;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities
{
    public static class PathExtension
    {
        /// <summary>
        /// Normalize a file path.
        /// </summary>
        /// <param name="src">the file path</param>
        /// <returns>a normalized path</returns>
        public static string NormalizePath(this string src)
        {
            if (src is null)
                return null;
            
            if (!Uri.TryCreate(src, UriKind.RelativeOrAbsolute, out Uri uri) || !uri.IsAbsoluteUri)
                return src;

            return Path.GetFullPath(uri.LocalPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Checks if the string is an valid uri.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Returns true, if the given path is an valid uri.</returns>
        public static bool IsValidUri(this string path)
        {
            if (path.IsNullOrEmpty())
                return false;

            try
            {
                // Uri(string) accepts only absolute URIs, so relative paths give false.
                _ = new Uri(path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Joins a path with another part.
        /// </summary>
        /// <param name="src">The src.</param>
        /// <param name="part">The part.</param>
        /// <returns>An combined path.</returns>
        public static string JoinPath(this string src, string part)
        {
            // A null src normalizes part alone. Path.Combine returns part unchanged when part is
            // rooted.
            return NormalizePath(src is null ? part : Path.Combine(src, part));
        }

        /// <summary>
        /// Checks if the given path is valid.
        /// </summary>
        /// <param name="path">The path.</param>
        public static bool IsValidPath(this string path)
        {
            // Longer than 32767 characters counts as invalid.
            if (path is null || path.Length > short.MaxValue)
                return false;

            var invalidPathChars = Path.GetInvalidPathChars();
            var filename = path.GetFileName();

            //'Path'-Method doesn't check for illegal 'filename'-entries. so lets do it exlicit:            
            if (invalidPathChars.Any(c => filename.Contains(c)))
                return false;

            // The path need not exist. Any exception from FileInfo means invalid.
            FileInfo fileInfo = null;
            try
            {
                fileInfo = new FileInfo(path);
            }
            catch (Exception)
            {
            }
            return fileInfo != null;
        }

        /// <summary>
        /// Gets the path of the special folder.
        /// </summary>
        /// <param name="specialFolder">The special folder.</param>
        /// <returns>The folder path</returns>
        public static string GetFolder(this System.Environment.SpecialFolder specialFolder)
        {
            // Gives an empty string when the folder does not exist on this system.
            return System.Environment.GetFolderPath(specialFolder);            
        }

        public static string ExpandEnvironmentVariables(this string path)
        {
            // Null stays null. Unknown %NAME% variables are left as written.
            return path is null ? null : Environment.ExpandEnvironmentVariables(path);
        }

        /// <summary>
        /// Gets the directory name.
        /// </summary>
        /// <param name="src">The source.</param>
        /// <returns>directory name</returns>
        public static string GetDirectoryName(this string src)
        {
            return Path.GetDirectoryName(src);
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <param name="src">The source.</param>
        /// <returns>filename</returns>
        public static string GetFileName(this string src)
        {
            return Path.GetFileName(src);
        }

        /// <summary>
        /// Gets the name of the file without extension.
        /// </summary>
        /// <param name="src">The source.</param>
        /// <returns>filename without extension</returns>
        public static string GetFileNameWithoutExtension(this string src)
        {
            return Path.GetFileNameWithoutExtension(src);
        }

        /// <summary>
        /// Gets the extension.
        /// </summary>
        /// <param name="src">The source.</param>
        /// <returns>extension of file</returns>
        public static string GetExtension(this string src)
        {
            return Path.GetExtension(src);
        }

        /// <summary>
        /// Determines whether [is path rooted].
        /// </summary>
        /// <param name="src">The source.</param>
        public static bool IsPathRooted(this string src)
        {
            return Path.IsPathRooted(src);
        }

        /// <summary>
        /// Adds a relative path to a filename, not having a path.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="path">The path.</param>
        /// <returns>A combined path</returns>
        public static string PrependPathIfNoneExists(this string filename, string path)
        {
            // Empty when filename has no directory part, e.g. "a.txt" with "C:\x" gives
            // "C:\x\a.txt". A filename that has its own directory keeps it, and path is ignored.
            string dir = filename.GetDirectoryName();
            if (dir == string.Empty)
                dir = path;

            return dir.JoinPath(filename.GetFileName());
        }
    }
}
