/*
 * Appends each entry as a line to one log file. Before each write it rotates that file by UTC day
 * or by size, either renaming it or gzipping it. It then prunes older rotated files and recreates
 * the file empty. Lines whose append throws an IOException are kept in memory and retried after a
 * later append succeeds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Abstractions;
using System.IO.Compression;
using System.Linq;
using Zenlelio.Micro.PredictiveAnalyticsLogger;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.PredictiveAnalytics;

[ExcludeFromCodeCoverage]
internal class MisadexFilePredictiveDataWriter : IPredictiveDataWriter
{
    /// <summary>
    /// Prefix for rotated file names, taken from the current file's UTC creation time.
    /// </summary>
    private const string TimestampFormat = "dd-MM-yy_HH-mm-ss";
    private const string GzExtension = ".gz";

    private static readonly ILog logger = LoggerFactory.GetLogger();
    private readonly string writerFileName;
    private readonly IFileSystem fileSystem;
    /// <summary>
    /// Failed lines held only in memory; an identical line is stored once, and the list is lost
    /// with the instance.
    /// </summary>
    private readonly List<string> tryToWriteLater = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="MisadexFilePredictiveDataWriter"/> class.
    /// </summary>
    /// <param name="options">File logging options containing target folder, file name and file type.</param>
    public MisadexFilePredictiveDataWriter(FileLoggingOptions options)
        : this(new FileSystem(), options)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MisadexFilePredictiveDataWriter"/> class.
    /// </summary>
    /// <param name="fileSystem">The filesystem layer to use.</param>
    /// <param name="options">File logging options containing target folder, file name and file type.</param>
    internal MisadexFilePredictiveDataWriter(IFileSystem fileSystem, FileLoggingOptions options)
    {
        this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        this.Options = options ?? throw new ArgumentNullException(nameof(options));
        // Fixed at construction, so replacing Options later changes the rotation settings but not
        // the path written to.
        this.writerFileName = this.fileSystem.Path.Combine(this.Options.TargetFolder, this.Options.FileName + this.Options.FileType);
    }

    /// <summary>
    /// Gets or sets file logging options.
    /// </summary>
    public FileLoggingOptions Options
    {
        get;
        set;
    }

    /// <summary>
    /// Writes the data to the destination.
    /// </summary>
    /// <param name="predictiveData">Single entry to be written.</param>
    public void WriteData(string predictiveData)
    {
        // Rotation must run first because it moves or deletes the current file, and
        // CreateEmptyFile then recreates it with a fresh creation time.
        this.RotateLogFile();
        this.CreateEmptyFile();

        try
        {
            this.fileSystem.File.AppendAllLines(
                this.writerFileName,
                new[]
                {
                    predictiveData
                });

            // Retries run only after the new line succeeds, so buffered lines land after it in the
            // file rather than in their original order.
            this.TryToWriteUnwrittenData();
        }
        catch (IOException ioe)
        {
            if (!this.tryToWriteLater.Contains(predictiveData))
                this.tryToWriteLater.Add(predictiveData);

            logger.Exception(ioe, nameof(this.WriteData));
        }
    }

    private void TryToWriteUnwrittenData()
    {
        // Iterates a copy because successful lines are removed from the list inside the loop; a
        // line that fails again stays for the next call.
        var copy = new List<string>(this.tryToWriteLater);
        foreach (var unwrittenData in copy)
        {
            try
            {
                this.fileSystem.File.AppendAllLines(
                    this.writerFileName,
                    new[]
                    {
                        unwrittenData
                    });

                this.tryToWriteLater.Remove(unwrittenData);
            }
            catch (IOException ioe)
            {
                logger.Exception(ioe, nameof(this.TryToWriteUnwrittenData));
            }
        }
    }

    private string GenerateRotatedFileName(string fileType, DateTime creationTimeUtc)
    {
        return this.fileSystem.Path.Combine(
                this.Options.TargetFolder,
                $"{creationTimeUtc.ToString(TimestampFormat)}_{this.Options.FileName}{fileType}");
    }

    private void CompressFile(IFileInfo fileToCompress, string destinationFilePath)
    {
        using (var originalFileStream = fileToCompress.OpenRead())
        {
            // The gzip copy is written only for a source that is neither hidden nor already ending
            // in .gz.
            if (!this.fileSystem.File.GetAttributes(fileToCompress.FullName).HasFlag(FileAttributes.Hidden) &&
                fileToCompress.Extension != GzExtension)
            {
                using (Stream compressedFileStream = this.fileSystem.File.Create(destinationFilePath))
                {
                    using var compressionStream = new GZipStream(
                        compressedFileStream,
                        CompressionLevel.Fastest);
                    originalFileStream.CopyTo(compressionStream);
                }
            }
        }

        // Placed after the using block so the read stream is closed before the file is deleted.
        this.fileSystem.File.Delete(fileToCompress.FullName);
    }

    private void RotateLogFile()
    {
        var info = this.fileSystem.FileInfo.New(this.writerFileName);

        if (!info.Exists || this.Options?.RotateByDay == false && this.Options?.RotateByFileSize == false)
        {
            return;
        }

        var creationTimeUtc = info.CreationTimeUtc;
        // For example, with FileSizeLimit 1000 a 1000-byte file rotates, because the test is
        // greater-or-equal.
        if (this.Options.RotateByDay && creationTimeUtc.Date < DateTime.UtcNow.Date ||
                this.Options.RotateByFileSize && info.Length >= this.Options.FileSizeLimit)
        {
            if (this.Options.CompressRotatedFile)
                this.CompressFile(info, this.GenerateRotatedFileName(GzExtension, creationTimeUtc));
            else
                this.fileSystem.File.Move(this.writerFileName, this.GenerateRotatedFileName(this.Options.FileType, creationTimeUtc));

            // Pruning runs only after a rotation, when the current file has already been moved or
            // deleted.
            this.ClearOldFiles();
        }
    }

    private void ClearOldFiles()
    {
        // Any file whose name contains FileName counts. With MaxRotatedFiles 3 and five such
        // files, the two with the oldest creation times are deleted.
        var oldFiles = this.fileSystem.DirectoryInfo.New(this.Options.TargetFolder)
            .EnumerateFiles()
            .Where(f => f.Name.Contains(this.Options.FileName))
            .OrderByDescending(f => f.CreationTimeUtc)
            .Skip(this.Options.MaxRotatedFiles)
            .ToArray();
        foreach (var oldFile in oldFiles)
        {
            oldFile.Delete();
        }
    }

    private void CreateEmptyFile()
    {
        if (!this.fileSystem.File.Exists(this.writerFileName))
        {
            this.fileSystem.Directory.CreateDirectory(Path.GetDirectoryName(this.writerFileName));
            this.fileSystem.File.Create(this.writerFileName).Dispose();
            // Day-based rotation compares this creation time, so it is set explicitly to the
            // moment the file is created.
            this.fileSystem.File.SetCreationTimeUtc(this.writerFileName, DateTime.UtcNow);
        }
    }
}
