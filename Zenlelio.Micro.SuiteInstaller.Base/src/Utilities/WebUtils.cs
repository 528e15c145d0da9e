/*
 * HTTP helpers built on an IHttpClientFactory: testing whether a URL answers, opening a URL
 * through the shell, reading a remote file's modification time, length and MD5 from response
 * headers, and mapping status codes to download results. The metadata readers log failures and
 * return them as a FileMetadata with MinValue time, zero length, empty hash and an error status
 * instead of throwing. GetWebFileMetadataAsync tries an asynchronous HEAD first and repeats it
 * synchronously when the status is neither 200 nor 404.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Numerics;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities;

public static class WebUtils
{
    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(WebUtils));

    /// <summary>
    /// Returns true if the specified URL points to a valid website.
    /// </summary>
    /// <param name="httpClientFactory"></param>
    /// <param name="url"></param>
    /// <returns></returns>
    public static async Task<bool> UrlIsValid(this IHttpClientFactory httpClientFactory, string url)
    {
        // Null, empty or whitespace URLs give false without any request.
        if (url.IsNullOrWhiteSpace())
        {
            return false;
        }

        return await CheckUrlAsync(httpClientFactory, url);
    }

    private static async Task<bool> CheckUrlAsync(this IHttpClientFactory httpClientFactory, string url)
    {
        HttpClient httpClient = httpClientFactory.CreateHttpClient();

        try
        {
            using HttpResponseMessage response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            // ResponseHeadersRead lets the call finish once headers arrive; only the status code
            // is used and the body is never read.
            int code = (int)response.StatusCode;

            // Codes 500–510 are logged and give false; 100–399 give true, e.g. 302 counts as
            // valid. Anything else, such as 404 or 511, falls through to false without a log
            // entry.
            if (code is >= 500 and <= 510)
            {
                logger.Debug($"The remote server has thrown an internal error. Url is not valid: {url}");
            }
            else if (code is >= 100 and < 400)
            {
                return true;
            }
        }
        catch (WebException exception)
        {
            // A ProtocolError status gives false silently; other WebException statuses are logged
            // as warnings before falling through to false.
            if (exception.Status == WebExceptionStatus.ProtocolError)
            {
                return false;
            }

            logger.Warn($"Unhandled status [{exception.Status}] returned for url: {url}", exception);
        }
        catch (Exception ex)
        {
            // Other failures, such as HttpClient's HttpRequestException or a timeout cancellation,
            // are logged as errors and also give false.
            logger.Error($"Could not test url {url}.", ex);
        }

        return false;
    }

    public static Process? OpenUrlInBrowser(string url)
    {
        try
        {
            logger.Info("Calling URL in default browser:");
            logger.Info(url);
            // UseShellExecute hands the URL to the operating system, which opens it with the
            // default handler; the returned Process can be null when no new process was started.
            return Process.Start(new ProcessStartInfo(url)
            {
                UseShellExecute = true
            });
        }
        catch (Win32Exception win32Exception)
        {
            // Only a Win32Exception with this error code is logged; any other Win32Exception is
            // swallowed, and in every failure case null is returned.
            if (win32Exception.ErrorCode == -2147467259)
            {
                logger.Error(win32Exception.Message);
            }
        }
        catch (Exception exception)
        {
            logger.Error(exception.Message);
        }

        return null;
    }

    public static FileMetadata GetWebFileMetadata(this IHttpClientFactory httpClientFactory, Uri sourceUri)
    {
        // Synchronous HEAD only, with no retry.
        return httpClientFactory.GetWebFileMetadataFromHeader(sourceUri);
    }

    public static async Task<FileMetadata> GetWebFileMetadataAsync(this IHttpClientFactory httpClientFactory, Uri sourceUri)
    {
        FileMetadata metadata = await httpClientFactory.GetWebFileMetadataFromHeaderAsync(sourceUri);

        // A 200 or 404 from the asynchronous HEAD is final; any other status triggers a second,
        // blocking HEAD whose result replaces the first. This includes, e.g., a 405 or the
        // BadRequest returned for caught exceptions.
        if (metadata.StatusCode != HttpStatusCode.OK && metadata.StatusCode != HttpStatusCode.NotFound)
        {
            metadata = httpClientFactory.GetWebFileMetadataFromHeader(sourceUri);
        }

        return metadata;
    }

    private static async Task<FileMetadata> GetWebFileMetadataFromHeaderAsync(this IHttpClientFactory httpClientFactory, Uri sourceUri)
    {
        try
        {
            using HttpClient httpClient = httpClientFactory.CreateHttpClient();

            httpClient.Timeout = TimeSpan.FromSeconds(15); // Default is 100
            // Adds a request header literally named Method; the HEAD verb itself comes from the
            // request message below.
            httpClient.DefaultRequestHeaders.Add("Method", "HEAD");

            HttpRequestMessage request = new(HttpMethod.Head, sourceUri);

            using HttpResponseMessage response = await httpClient.SendAsync(request);

            // Last-Modified, Content-Length and Content-MD5 are content headers in HttpClient;
            // absent ones fall back to MinValue and 0.
            HttpContentHeaders responseHeader = response.Content.Headers;

            DateTimeOffset lastModified = responseHeader.LastModified ?? DateTimeOffset.MinValue;
            long length = responseHeader.ContentLength ?? 0;
            string md5Hash = responseHeader.ContentMD5.CreateHashString();

            // SendAsync does not throw on error statuses, so a 403 or 500 reply is returned here
            // with its status rather than through a catch block.
            return new FileMetadata(lastModified, length, md5Hash, response.StatusCode);
        }
        catch (WebException webException)
        {
            // Only a WebException carrying an HttpWebResponse with a status yields that status;
            // otherwise control reaches the BadRequest result at the end.
            if (webException.Response is HttpWebResponse { StatusCode: { } code } wr)
            {
                string message = code == HttpStatusCode.Forbidden ? "WebException in GetFileSize; Access denied" : $"WebException in GetFileSize; ResponseStatusCode={code}.";
                logger.Error(message, webException);

                return new FileMetadata(DateTimeOffset.MinValue, 0, string.Empty, code);
            }
        }
        catch (HttpRequestException exception)
        {
            // StatusCode is null when no response was received, e.g. on a connection failure, and
            // BadRequest is returned in that case.
            logger.Error($"Cannot get file metadata: status code: {exception.StatusCode}", exception);

            return new FileMetadata(DateTimeOffset.MinValue, 0, string.Empty, exception.StatusCode ?? HttpStatusCode.BadRequest);
        }
        catch (Exception ex)
        {
            logger.Error("Exception in GetFileSize", ex);
        }

        // Reached after any other exception or a WebException without an HTTP response.
        return new FileMetadata(DateTimeOffset.MinValue, 0, string.Empty, HttpStatusCode.BadRequest);
    }

    /// <summary>
    /// Same steps and failure results as the asynchronous reader, but HttpClient.Send blocks the
    /// calling thread until the reply arrives.
    /// </summary>
    private static FileMetadata GetWebFileMetadataFromHeader(this IHttpClientFactory httpClientFactory, Uri sourceUri)
    {
        try
        {
            using HttpClient httpClient = httpClientFactory.CreateHttpClient();

            httpClient.Timeout = TimeSpan.FromSeconds(15); // Default is 100
            httpClient.DefaultRequestHeaders.Add("Method", "HEAD");

            HttpRequestMessage request = new(HttpMethod.Head, sourceUri);

            using HttpResponseMessage response = httpClient.Send(request);

            HttpContentHeaders responseHeader = response.Content.Headers;

            FileMetadata fileMetadata = new(
                responseHeader.LastModified ?? DateTimeOffset.MinValue,
                responseHeader.ContentLength ?? 0,
                responseHeader.ContentMD5.CreateHashString(),
                response.StatusCode
            );

            return fileMetadata;
        }
        catch (WebException webException)
        {
            if (webException.Response is HttpWebResponse { StatusCode: { } code } wr)
            {
                string message = code == HttpStatusCode.Forbidden ? "WebException in GetFileSize; Access denied" : $"WebException in GetFileSize; ResponseStatusCode={code}.";
                logger.Error(message, webException);

                return new FileMetadata(DateTimeOffset.MinValue, 0, string.Empty, code);
            }
        }
        catch (HttpRequestException exception)
        {
            logger.Error($"Cannot get file metadata: status code: {exception.StatusCode}", exception);

            return new FileMetadata(DateTimeOffset.MinValue, 0, string.Empty, exception.StatusCode ?? HttpStatusCode.BadRequest);
        }
        catch (Exception ex)
        {
            logger.Error("Exception in GetFileSize", ex);
        }

        return new FileMetadata(DateTimeOffset.MinValue, 0, string.Empty, HttpStatusCode.BadRequest);
    }

    private static async Task<FileMetadata> GetWebFileMetadataUsingRangeAsync(this IHttpClientFactory httpClientFactory, Uri sourceUri)
    {
        try
        {
            using HttpClient httpClient = httpClientFactory.CreateHttpClient();

            httpClient.Timeout = TimeSpan.FromSeconds(15); // Default is 100
            httpClient.DefaultRequestHeaders.Add("Method", "GET");
            // The Range 0-0 header asks for just the first byte, so a server that honours it
            // replies 206 with content headers describing that one-byte part.
            httpClient.DefaultRequestHeaders.Range = new RangeHeaderValue(0, 0);

            HttpRequestMessage request = new(HttpMethod.Get, sourceUri);

            using HttpResponseMessage response = await httpClient.SendAsync(request);

            HttpContentHeaders responseHeader = response.Content.Headers;

            FileMetadata fileMetadata = new(
                responseHeader.LastModified ?? DateTimeOffset.MinValue,
                responseHeader.ContentLength ?? 0,
                responseHeader.ContentMD5.CreateHashString(),
                response.StatusCode
            );

            return fileMetadata;
        }
        catch (WebException webException)
        {
            if (webException.Response is HttpWebResponse { StatusCode: { } code } wr)
            {
                string message = code == HttpStatusCode.Forbidden ? "WebException in GetFileSize; Access denied" : $"WebException in GetFileSize; ResponseStatusCode={code}.";
                logger.Error(message, webException);

                return new FileMetadata(DateTimeOffset.MinValue, 0, string.Empty, code);
            }
        }
        catch (Exception ex)
        {
            // HttpRequestException and timeouts land here too, as this reader has no separate
            // catch for them, giving BadRequest.
            logger.Error("Exception in GetFileSize", ex);
        }

        return new FileMetadata(DateTimeOffset.MinValue, 0, string.Empty, HttpStatusCode.BadRequest);
    }

    public static string Base64UrlEncode(byte[] input)
    {
        // Base64url form: + becomes -, / becomes _ and padding is dropped, e.g. bytes FB FF give
        // +/8= and then -_8.
        return Convert.ToBase64String(input).Replace('+', '-').Replace('/', '_').Replace("=", string.Empty);
    }

    public static bool IsSuccess(this HttpStatusCode code)
    {
        return (int)code is >= 200 and < 300;
    }

    public static DownloadResult ToDownloadResult(this HttpStatusCode code)
    {
        // Every code below 400, including 1xx and 3xx, counts as OK.
        if ((int)code < 400)
            return DownloadResult.OK;

        // Remaining codes map by kind, e.g. 504 gives NoResponse, 502 NetworkError and 511
        // ProxyError; any code not listed, such as 418, gives UnspecifiedError.
        return code switch
        {
            HttpStatusCode.Unauthorized or
                HttpStatusCode.Forbidden => DownloadResult.AccessDenied,
            HttpStatusCode.NotFound or
                HttpStatusCode.Gone => DownloadResult.FileNotFound,
            HttpStatusCode.RequestTimeout or
                HttpStatusCode.GatewayTimeout => DownloadResult.NoResponse,
            HttpStatusCode.BadRequest or
                HttpStatusCode.PaymentRequired or
                HttpStatusCode.MethodNotAllowed or
                HttpStatusCode.NotAcceptable or
                HttpStatusCode.Conflict or
                HttpStatusCode.LengthRequired or
                HttpStatusCode.PreconditionFailed or
                HttpStatusCode.RequestEntityTooLarge or
                HttpStatusCode.RequestUriTooLong or
                HttpStatusCode.UnsupportedMediaType or
                HttpStatusCode.RequestedRangeNotSatisfiable or
                HttpStatusCode.ExpectationFailed or
                HttpStatusCode.MisdirectedRequest or
                HttpStatusCode.UnprocessableEntity or
                HttpStatusCode.Locked or
                HttpStatusCode.FailedDependency or
                HttpStatusCode.PreconditionRequired or
                HttpStatusCode.TooManyRequests or
                HttpStatusCode.RequestHeaderFieldsTooLarge or
                HttpStatusCode.UnavailableForLegalReasons or
                HttpStatusCode.InternalServerError or
                HttpStatusCode.NotImplemented or
                HttpStatusCode.ServiceUnavailable or
                HttpStatusCode.VariantAlsoNegotiates or
                HttpStatusCode.InsufficientStorage or
                HttpStatusCode.LoopDetected or
                HttpStatusCode.NotExtended => DownloadResult.ServerFault,
            HttpStatusCode.BadGateway or
                HttpStatusCode.HttpVersionNotSupported => DownloadResult.NetworkError,
            HttpStatusCode.UseProxy or
                HttpStatusCode.ProxyAuthenticationRequired or
                HttpStatusCode.UpgradeRequired or
                HttpStatusCode.NetworkAuthenticationRequired => DownloadResult.ProxyError,
            _ => DownloadResult.UnspecifiedError
        };
    }
}
