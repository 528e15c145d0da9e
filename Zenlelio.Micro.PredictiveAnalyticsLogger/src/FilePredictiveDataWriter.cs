/*
 * Writes each record as one line to a single log file and rotates that file by day and/or by size
 * before each write. The active path is built once in the constructor, while rotation and cleanup
 * read Options on every call. On rotation the file is either renamed with a creation timestamp
 * prefix or gzip-compressed, and the oldest matching files beyond MaxRotatedFiles are then
 * deleted. File-system and clock access go through injected abstractions so they can be replaced.
 */
namespace Zenlelio.Micro.PredictiveAnalyticsLogger
{
    using System;
    using System.IO;
    using System.IO.Abstractions;
    using System.IO.Compression;
    using System.Linq;

    public class FilePredictiveDataWriter : IPredictiveDataWriter
    {
        /// <summary>
        /// The timestamp is day-month-two-digit-year, then an underscore and hour-minute-second. It
        /// has no sub-second part, so two rotations of files created in the same second get the
        /// same name.
        /// </summary>
        private const string timestampFormat = "dd-MM-yy_HH-mm-ss";
        private readonly string writerFileName;
        private readonly IFileSystem fileSystem;
        private readonly IDateProvider timeProvider;

        public FilePredictiveDataWriter(FileLoggingOptions options)
            : this(new FileSystem(), new DateProvider(), options)
        {
        }

        internal FilePredictiveDataWriter(IFileSystem fileSystem, IDateProvider timeProvider, FileLoggingOptions options)
        {
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
            this.Options = options ?? throw new ArgumentNullException(nameof(options));

            this.writerFileName = this.fileSystem.Path.Combine(this.Options.TargetFolder, this.Options.FileName + this.Options.FileType);
        }

        public FileLoggingOptions Options { get; set; }

        public void WriteData(string predictiveData)
        {
            // The order matters: rotate the old file away, recreate an empty one if needed, then
            // append. AppendAllLines adds a line terminator after the record.
            this.RotateLogFile();
            this.CreateEmptyFile();
            this.fileSystem.File.AppendAllLines(this.writerFileName, new[] { predictiveData });
        }

        private string GenerateRotatedFileName(string fileType, DateTime creationTimeUtc)
        {
            // For FileName "app" and a file type of ".log", this produces "<timestamp>_app.log" in
            // the target folder.
            return this.fileSystem.Path.Combine(
                this.Options.TargetFolder,
                creationTimeUtc.ToString(timestampFormat) + "_" + this.Options.FileName + fileType);
        }

        private void CompressFile(IFileInfo fileToCompress, string destinationFilePath)
        {
            bool compressed = false;
            // The read stream stays open while the gzip copy runs. It is closed before the source
            // is deleted or moved.
            using (Stream originalFileStream = fileToCompress.OpenRead())
            {
                // Hidden files and files already ending in .gz are not copied; they are moved
                // uncompressed below instead.
                if (!this.fileSystem.File.GetAttributes(fileToCompress.FullName).HasFlag(FileAttributes.Hidden) &&
                    fileToCompress.Extension != ".gz")
                {
                    using (Stream compressedFileStream = this.fileSystem.File.Create(destinationFilePath))
                    using (GZipStream compressionStream = new GZipStream(compressedFileStream, CompressionLevel.Fastest))
                    {
                        originalFileStream.CopyTo(compressionStream);
                    }

                    compressed = true;
                }
            }

            // Deletion or move waits until the read stream is closed.
            if (compressed)
            {
                this.fileSystem.File.Delete(fileToCompress.FullName);
            }
            else
            {
                // The moved file keeps the configured extension rather than ".gz".
                this.fileSystem.File.Move(fileToCompress.FullName, this.GenerateRotatedFileName(this.Options.FileType, fileToCompress.CreationTimeUtc));
            }
        }

        private void RotateLogFile()
        {
            IFileInfo currentFile = this.fileSystem.FileInfo.FromFileName(this.writerFileName);

            // Nothing is done when there is no current file or when both rotation modes are off.
            if (!currentFile.Exists || !this.Options.RotateByDay && !this.Options.RotateByFileSize)
            {
                return;
            }

            var creationDateTimeUtc = currentFile.CreationTimeUtc;

            // Day rotation compares calendar dates in UTC, so a file created on an earlier UTC day
            // rotates on the first write of a new day. With the default limit of 50000000, a file
            // of exactly 50000000 bytes already triggers rotation.
            if (this.Options.RotateByDay && creationDateTimeUtc.Date < this.timeProvider.GetUtcNow().Date
             || this.Options.RotateByFileSize && currentFile.Length >= this.Options.FileSizeLimit)
            {
                if (this.Options.CompressRotatedFile)
                {
                    this.CompressFile(currentFile, this.GenerateRotatedFileName(".gz", creationDateTimeUtc));
                }
                else
                {
                    this.fileSystem.File.Move(this.writerFileName, this.GenerateRotatedFileName(this.Options.FileType, creationDateTimeUtc));
                }

                // Cleanup runs only after a rotation, when the active file has just been moved
                // away.
                this.ClearOldFiles();
            }
        }

        private void ClearOldFiles()
        {
            // Any file in the folder whose name contains FileName is counted, newest first by
            // creation time. With MaxRotatedFiles 10 and 12 matches, the 2 oldest are deleted.
            foreach (var fileToDelete in this.fileSystem.DirectoryInfo.FromDirectoryName(this.Options.TargetFolder)
                .EnumerateFiles()
                .Where(f => f.Name.Contains(this.Options.FileName))
                .OrderByDescending(f => f.CreationTimeUtc)
                .Skip(this.Options.MaxRotatedFiles)
                .ToArray())
            {
                fileToDelete.Delete();
            }
        }

        private void CreateEmptyFile()
        {
            if (!this.fileSystem.File.Exists(this.writerFileName))
            {
                this.fileSystem.Directory.CreateDirectory(Path.GetDirectoryName(this.writerFileName));
                this.fileSystem.File.Create(this.writerFileName).Dispose();
                // The creation time is stamped from the injected provider, so day-based rotation
                // compares against the same clock that GetUtcNow reports.
                this.fileSystem.File.SetCreationTime(this.writerFileName, this.timeProvider.GetUtcNow());
            }
        }
    }
}
