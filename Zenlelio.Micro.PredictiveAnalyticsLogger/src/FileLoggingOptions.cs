/*
 * Holds and validates the settings for file output: target folder, file name and extension, size
 * limit, and the rotation and compression switches. Every string setter goes through CheckValue,
 * so bad input throws at the point where it is assigned, including inside the constructor. The
 * folder has environment variables expanded after it is checked. The extension is stored as given
 * and gets its leading dot when it is read.
 */
namespace Zenlelio.Micro.PredictiveAnalyticsLogger
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class FileLoggingOptions
    {
        private static readonly ISet<char> InvalidFileNameChars = new HashSet<char>(Path.GetInvalidFileNameChars());
        /// <summary>
        /// The platform's invalid path characters plus wildcard, quote and angle-bracket
        /// characters, so a folder value cannot contain patterns or quoted segments.
        /// </summary>
        private static readonly ISet<char> InvalidPathChars =
            new HashSet<char>(Path.GetInvalidPathChars()) { '*', '?', '"', '<', '>' };

        private int maxRotatedFiles = 10;
        private string targetFolder = string.Empty;
        private string fileName = string.Empty;
        private string fileType = string.Empty;

        public FileLoggingOptions(string targetFolder, string fileName, string fileType)
        {
            this.TargetFolder = targetFolder;
            this.FileName = fileName;
            this.FileType = fileType;
        }

        /// <summary>
        /// The size in bytes at which size-based rotation starts. It is not validated.
        /// </summary>
        public long FileSizeLimit { get; set; } = 50000000;

        public string TargetFolder
        {
            get
            {
                return this.targetFolder;
            }

            set
            {
                // Validation runs before expansion, so "%TEMP%\logs" passes the check (percent is
                // allowed) and is stored in its expanded form.
                this.targetFolder = Environment.ExpandEnvironmentVariables(CheckValue(value, InvalidPathChars, nameof(this.TargetFolder)));
            }
        }

        public string FileName
        {
            get
            {
                return this.fileName;
            }

            set
            {
                this.fileName = CheckValue(value, InvalidFileNameChars, nameof(this.FileName));
            }
        }

        public string FileType
        {
            get
            {
                // "log" and ".log" both read back as ".log", so callers can add this value
                // directly after the file name.
                return this.fileType.StartsWith(".") ? this.fileType : "." + this.fileType;
            }

            set
            {
                this.fileType = CheckValue(value, InvalidFileNameChars, nameof(this.FileType));
            }
        }

        public bool RotateByDay { get; set; }

        public bool RotateByFileSize { get; set; }

        public bool CompressRotatedFile { get; set; }

        public int MaxRotatedFiles
        {
            get
            {
                return this.maxRotatedFiles;
            }

            set
            {
                // Zero and negative values are rejected. Otherwise no rotated files would be kept.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(this.MaxRotatedFiles),
                        $"{nameof(this.MaxRotatedFiles)} should be > 0");
                }

                this.maxRotatedFiles = value;
            }
        }

        /// <summary>
        /// Checks run in order: a null value throws ArgumentNullException, a blank value throws
        /// ArgumentException, and then the value is checked for any character in the set.
        /// </summary>
        private static string CheckValue(string value, ISet<char> invalidChars, string paramName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException($"{paramName} must not be empty.", paramName);
            }

            if (value.Intersect(invalidChars).Any())
            {
                throw new ArgumentException(
                    $"{paramName} must not contain any of the following invalid characters: " + string.Join(",", invalidChars.Where(c => !char.IsControl(c))),
                    paramName);
            }

            return value;
        }
    }
}
