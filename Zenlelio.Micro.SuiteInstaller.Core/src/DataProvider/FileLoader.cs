using log4net;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataProvider;

/// <summary>
/// The file loader allows loading text content from a file or an http(s) web location. The
/// file loader reads from the network for http(s) uris and from the file system otherwise.
/// </summary>
public class FileLoader : IFileLoader
{
    /// <summary>
    /// Logger.
    /// </summary>
    private static readonly ILog logger = LoggerFactory.GetLogger();
    
    #region Private fields

    private readonly IFileSystemEx fileSystem;

    private readonly string primaryUrl;
    private readonly string? secondaryUrl;

    private int errorCount;

    #endregion

    #region Constructor and destructor

    /// <summary>
    /// Default constructor.
    /// </summary>
    /// <param name="fileSystem">File system to use.</param>
    /// <param name="primaryUrl">Primary Url. This is the source that is used with high priority.</param>
    /// <param name="secondaryUrl">Secondary Url. This is the source that is used with low priority.</param>
    public FileLoader(IFileSystemEx fileSystem, string primaryUrl, string? secondaryUrl = null)
    {
        this.fileSystem = fileSystem;
        this.primaryUrl = primaryUrl;
        this.secondaryUrl = secondaryUrl;
    }

    #endregion

    #region Public properties

    /// <inheritdoc />
    public DataProviderStatus LastStatus { get; private set; }

    #endregion

    /// <inheritdoc/>
    public override string ToString()
    {
        return $@"FileLoader ('{primaryUrl}')";
    }

    #region Public methods

    /// <inheritdoc />
    public async Task<string> LoadAsync()
    {
        var url = primaryUrl;
        var content = await ReadDataAsync(url);
        // The secondary address is tried only after the primary one has failed, including all of
        // its retries.
        if (LastStatus != DataProviderStatus.OK && secondaryUrl != null)
        {
            url = secondaryUrl;
            content = await ReadDataAsync(url);
        }

        return content;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Helper method to read form an <see cref="Uri" /> by using the correct asynchronuous provider.
    /// </summary>
    /// <param name="url">Url.</param>
    /// <returns></returns>
    private async Task<string> ReadDataAsync( string? url )
    {
        var uri = new Uri(url!);

        if( uri.IsFile )
        {
            return await ReadFileDataAsync(uri);
        }

        return await ReadWebDataWithRetryAsync(uri);
    }

    /// <summary>
    /// Helper method that reads data from url and will retry in case of errors.
    /// </summary>
    /// <param name="uri">Url.</param>
    /// <returns>Any string (may be empty in case of error).</returns>
    private async Task<string> ReadWebDataWithRetryAsync(Uri uri)
    {
        var content = await ReadWebDataAsync(uri);

        // Up to three attempts in total: errorCount is raised by each failed read and reset on
        // success or once the attempts are used up.
        while( LastStatus != DataProviderStatus.OK )
        {
            logger.Warn($@"Read remote file (Status: {LastStatus}, Errors: {errorCount})!");
            if( errorCount < 3 )
            {
                // Blocks the calling thread for the pause between attempts rather than awaiting.
                Thread.Sleep( 50 );
                content = await ReadWebDataAsync( uri );
            }
            else
            {
                logger.Error($@"Error in read remote file '{uri}' (Error: {LastStatus})!");
                errorCount = 0;
                return string.Empty;
            }
        }

        errorCount = 0;

        return content;
    }

    /// <summary>
    /// Helper method that reads a local data file (depends on which file system was configured).
    /// </summary>
    /// <param name="uri">File uri.</param>
    /// <returns>Any string (may be empty in case of error).</returns>
    private Task<string> ReadFileDataAsync(Uri uri)
    {
        var path = uri.LocalPath;

        if (fileSystem.File.Exists(path))
        {
            LastStatus = DataProviderStatus.OK;

            using var stream = fileSystem.File.OpenRead(path);
            var content = CompressedFile.Read(stream);

            return Task.FromResult(content);
        }

        try
        {
            // A drive-letter root that exists but is not ready is reported as unmounted, separate
            // from a missing file.
            var driveRoot = fileSystem.Path.GetPathRoot(path);
            if (!driveRoot.IsNullOrEmpty())
            {
                if (char.IsLetter(driveRoot!, 0))
                {
                    if (!fileSystem.DriveInfo.New(driveRoot!).IsReady)
                    {
                        LastStatus = DataProviderStatus.PackageDataBaseFileUnmounted;
                        return Task.FromResult(string.Empty);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.Warn($@"Error reading drive info {path}", ex);
            // Should not happen, except with the Null-file system
        }

        LastStatus = DataProviderStatus.PackageDataBaseFileNotFound;

        return Task.FromResult(string.Empty);
    }
    /// <summary>
    /// Helper method that reads a remote data file.
    /// </summary>
    /// <param name="url">Url.</param>
    /// <returns>Any string (may be empty in case of error).</returns>
    private async Task<string> ReadWebDataAsync(Uri url)
    {
        using var client = new ProxyEnabledHttpClient();

        try
        {
            logger.Info($@"Reading url: {url}");
            var response = await client.GetAsync(url.AbsoluteUri);

            response.EnsureSuccessStatusCode();

            LastStatus = DataProviderStatus.OK;

            var result = await response.Content.ReadAsByteArrayAsync();
            var stream = new MemoryStream(result);
            try
            {
                // The payload is tried as compressed first; on invalid data the same bytes are
                // reread from the start as plain text.
                return await CompressedFile.ReadAsync(stream);
            }
            catch (InvalidDataException )
            {
                logger.Warn(@"Could not read package database aas compressed stream; returning uncompressed database.");
                stream.Position = 0;
                return await new StreamReader(stream).ReadToEndAsync();
            }
        }
        catch (HttpRequestException ex)
        {
            logger.Warn($@"Error reading url {url}", ex);
            // With no status code, as with a connection failure, it counts as a server error and
            // so maps to ConnectionError.
            var statusCode = ex.StatusCode.GetValueOrDefault(HttpStatusCode.InternalServerError);
            // Codes below 100 are not valid HTTP statuses and are treated as a missing file.
            if ((int)statusCode < 100)
            {
                statusCode = HttpStatusCode.NotFound;
            }
            LastStatus = (statusCode).ToDataProviderStatus();
        }
        catch (Exception ex)
        {
            logger.Warn($@"Error reading url {url}", ex);
            LastStatus = (HttpStatusCode.InternalServerError).ToDataProviderStatus();
        }
        errorCount++;

        return string.Empty;
    }

    #endregion
}
