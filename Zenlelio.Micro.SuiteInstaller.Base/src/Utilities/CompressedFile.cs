/*
 * Writes a string as the single UTF-8 entry of a new zip file and reads text back from streams
 * that may hold either such a zip or plain text. The Read methods first try the zip path and, on
 * any exception, rewind to position zero and read the whole stream as text, so callers must pass a
 * seekable stream. Only the first archive entry is read; an archive with no entries yields an
 * empty string.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities
{
    public static class CompressedFile
    {
        public static void Write(IFileSystem filesystem, string filename, string entryFilename, string content)
        {
            // Resolving the full path first lets the directory be derived and created, and
            // FileMode.Create overwrites an existing file.
            filename = filesystem.Path.GetFullPath(filename);
            Console.WriteLine(@"Writing compressed file '" + filename + @"'");

            var dirName = filesystem.Path.GetDirectoryName(filename);
            if (dirName != null)
            {
                filesystem.Directory.CreateDirectory(dirName);
            }

            // Using declarations dispose in reverse order, so the entry and archive are flushed
            // before the file stream closes.
            using var fileStream = filesystem.FileStream.New(filename, FileMode.Create);
            using var archive = new ZipArchive(fileStream, ZipArchiveMode.Create, true);
            var zipEntry = archive.CreateEntry(entryFilename, CompressionLevel.Optimal);
            var contentBytes = Encoding.UTF8.GetBytes(content);
            using var entryStream = zipEntry.Open();
            using var contentStream = new MemoryStream(contentBytes);
            contentStream.CopyTo(entryStream);
        }

        public static string Read(Stream inputStream)
        {
            try
            {
                return ReadCompressed(inputStream);
            }
            catch
            {
                inputStream.Position = 0;
                return new StreamReader(inputStream).ReadToEnd();
            }
        }

        public static string ReadCompressed(Stream inputStream)
        {
            using var zipArchive = new ZipArchive(inputStream, ZipArchiveMode.Read);
            if (zipArchive.Entries.Count > 0)
            {
                using var entryStream = zipArchive.Entries[0].Open();
                return new StreamReader(entryStream).ReadToEnd();
            }

            return string.Empty;
        }

        public static async Task<string> ReadAsync(Stream inputStream)
        {
            try
            {
                return await ReadCompressedAsync(inputStream);
            }
            catch
            {
                // Any failure of the zip attempt, including a stream that is not a zip, lands
                // here; the reader then decodes from the start.
                inputStream.Position = 0;
                return await new StreamReader(inputStream).ReadToEndAsync();
            }
        }

        public static async Task<string> ReadCompressedAsync(Stream inputStream)
        {
            using var zipArchive = new ZipArchive(inputStream, ZipArchiveMode.Read);
            if (zipArchive.Entries.Count > 0)
            {
                using var entryStream = zipArchive.Entries[0].Open();
                return await new StreamReader(entryStream).ReadToEndAsync();
            }

            return string.Empty;
        }
    }
}
