using System;

namespace Zenlelio.Micro.SuiteInstaller.Base
{
    /// <summary>
    /// Holds a file version and a product version. Either may be null when built from empty
    /// strings.
    /// </summary>
    public class VersionInfo : IFileVersionInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VersionInfo"/> class.
        /// </summary>
        /// <param name="fileVersion">The file version.</param>
        /// <param name="productVersion">The product version.</param>
        public VersionInfo(Version fileVersion, Version productVersion)
        {
            FileVersion = fileVersion;
            ProductVersion = productVersion;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionInfo"/> class.
        /// </summary>
        /// <param name="fileVersion">The file version.</param>
        /// <param name="productVersion">The product version.</param>
        public VersionInfo(string fileVersion, string productVersion)
        {
            if (!string.IsNullOrEmpty(fileVersion))
                FileVersion = new Version(fileVersion.Split(FileSystemEx.versionDelimiters, StringSplitOptions.RemoveEmptyEntries)[0]);

            if (!string.IsNullOrEmpty(productVersion))
                ProductVersion = new Version(productVersion.Split(FileSystemEx.versionDelimiters, StringSplitOptions.RemoveEmptyEntries)[0]);
        }

        /// <summary>
        /// Gets the file version.
        /// </summary>
        /// <value>The file version.</value>
        public Version? FileVersion { get; }

        /// <summary>
        /// Gets the product version.
        /// </summary>
        /// <value>The product version.</value>
        public Version? ProductVersion { get; }
    }
}
