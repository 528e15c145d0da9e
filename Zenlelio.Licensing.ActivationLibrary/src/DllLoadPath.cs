using System.IO;
using Zenlelio.Licensing.ActivationLibrary.FlexNetCommon;

namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// Represents the location where the dlls are searched at initialization.
    /// </summary>
    public class DllLoadPath
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DllLoadPath"/> class.
        /// </summary>
        /// <param name="path">The directory where the dlls are saved.</param>
        public DllLoadPath(string path)
        {
            // DirectoryInfo only holds the path, so the directory does not have to exist yet; a
            // relative path is resolved against the current directory.
            Directory = new DirectoryInfo(path);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DllLoadPath"/> class that depends on the operating system.
        /// </summary>
        /// <param name="x86Path">The directory for x86 dlls.</param>
        /// <param name="x64Path">The directory for x64 dlls.</param>
        public DllLoadPath(string x86Path, string x64Path)
        {
            // The choice follows the bitness of the running process, not of the operating system,
            // so a 32-bit process on 64-bit Windows uses x86Path.
            Directory = new DirectoryInfo(System.Environment.Is64BitProcess ? x64Path : x86Path);
        }

        /// <summary>
        /// Gets the directory path where the dlls are located.
        /// </summary>
        public DirectoryInfo Directory { get; }

        /// <summary>
        /// Gets the current directory.
        /// </summary>
        public static DllLoadPath Default => new DllLoadPath(".");

        /// <summary>
        /// Gets the load path, which depends directly on the location of the executing assembly.
        /// </summary>
        public static DllLoadPath DotNetRuntimeNativeDirectory
        {
            get
            {
                // The search starts from the folder that holds the assembly defining
                // CommonLibrary. If that folder cannot be found, "." is used instead, which means
                // the current directory.
                var parentDir = Path.Combine(Path.GetDirectoryName(typeof(CommonLibrary).Assembly.Location) ?? ".", "runtimes");
                // Gives runtimes\win-x86\native or runtimes\win-x64\native under that folder,
                // depending on the process bitness.
                return new DllLoadPath(Path.Combine(parentDir, "win-x86", "native"), Path.Combine(parentDir, "win-x64", "native"));
            }
        }

        /// <summary>
        /// Gets the full path to a library in load directory.
        /// </summary>
        /// <param name="libraryName"></param>
        /// <returns></returns>
        public string GetLibraryPath(string libraryName) => Path.Combine(Directory.FullName, libraryName);
    }
}
