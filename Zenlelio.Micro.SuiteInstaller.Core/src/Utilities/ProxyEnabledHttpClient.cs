/*
 * Wraps a lazily built HttpClient that carries the user's proxy credentials, and when a proxy
 * answers 407 it prompts for new credentials and repeats the request. SendAsync and both GetAsync
 * overloads loop through RepeatWithProxyAuthentication. That method shows the dialog, saves
 * accepted credentials to user settings and replaces the client with one built from them, copying
 * default headers and timeout. GetAsyncInternal turns failures into synthetic responses so the
 * loop can read a status code. Send makes a single attempt.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Runtime.Versioning;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities;

/// <summary>
/// A specialized HTTP client that supports proxy authentication.
/// </summary>
public class ProxyEnabledHttpClient : IDisposable
{
    #region Private fields

    private static readonly ILog logger = LoggerFactory.GetLogger();

    /// <summary>
    /// Stays null until the HttpClient property is first read, and is reset to null when new proxy
    /// credentials replace the client.
    /// </summary>
    private HttpClient? httpClient;
    /// <summary>
    /// Set once the user accepts the dialog and never cleared, so every later prompt from this
    /// instance shows the invalid-credentials message.
    /// </summary>
    private bool credentialsEntered;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public ProxyEnabledHttpClient()
    {
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Default request headers.
    /// </summary>
    public HttpRequestHeaders DefaultRequestHeaders
    {
        get
        {
            return HttpClient.DefaultRequestHeaders;
        }
    }

    /// <summary>
    /// Request timeouts.
    /// </summary>
    public TimeSpan Timeout
    {
        set
        {
            HttpClient.Timeout = value;
        }
    }

    #region Private properties

    private HttpClient HttpClient
    {
        get
        {
            // Credentials are read from user settings only here, so a change to them takes effect
            // only when the field is null and a new client is built.
            if (httpClient == null)
            {
                var handler = new HttpClientHandler();
                var userSettings = ServiceLocator.GetInstance<IUserSettings>();
                handler.DefaultProxyCredentials = userSettings.ProxyCredentials;
                var httpFactory = ServiceLocator.GetInstance<IHttpClientFactory>();
                httpClient = httpFactory.CreateHttpClient(handler);
            }

            return httpClient;
        }
    }

    #endregion

    #endregion

    #region Public methods

    /// <summary>
    /// Dispose client.
    /// </summary>
    public void Dispose()
    {
        // Goes through the property, so an instance that never sent anything creates a client here
        // before disposing it.
        this.HttpClient.Dispose();
    }

    /// <summary>
    /// Sends a HTTP request.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    [UnsupportedOSPlatform("browser")]
    public HttpResponseMessage Send(HttpRequestMessage request)
    {
        var response = this.HttpClient.Send(request);

        return response;
    }

    /// <summary>
    /// Sends a HTTP request asynchronously.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
    {
        // Unlike the GET paths, exceptions from this first send and from the retries reach the
        // caller instead of becoming a status code.
        HttpResponseMessage response = await this.HttpClient.SendAsync(request);
        // Loops until the response is not 407 or the user cancels the dialog. Each retry sends a
        // copy of the request, since HttpClient rejects a request message that was already sent.
        while (RepeatWithProxyAuthentication(response.StatusCode))
        {
            request = CloneRequest(request);
            response = await this.HttpClient.SendAsync(request).ConfigureAwait(false);
        }

        return response;
    }

    /// <summary>
    /// Gets a URI.
    /// </summary>
    /// <param name="requestUri"></param>
    /// <returns></returns>
    public async Task<HttpResponseMessage> GetAsync(string requestUri)
    {
        HttpResponseMessage response = await this.GetAsyncInternal(requestUri, HttpCompletionOption.ResponseContentRead);
        while (RepeatWithProxyAuthentication(response.StatusCode))
        {
            // A new request is built from the URI on each pass, so no clone is needed here.
            response = await this.GetAsyncInternal(requestUri, HttpCompletionOption.ResponseContentRead);
        }

        return response;
    }

    /// <summary>
    /// Gets a URI.
    /// </summary>
    /// <param name="requestUri"></param>
    /// <param name="completionOption"></param>
    /// <returns></returns>
    public async Task<HttpResponseMessage> GetAsync(string requestUri, HttpCompletionOption completionOption)
    {
        HttpResponseMessage response = await this.GetAsyncInternal(requestUri, completionOption);
        while (RepeatWithProxyAuthentication(response.StatusCode))
        {
            response = await this.GetAsyncInternal(requestUri, completionOption);
        }

        return response;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Copies method, URI, version and request headers; the Content object is the same instance as
    /// on the original request.
    /// </summary>
    private static HttpRequestMessage CloneRequest(HttpRequestMessage request)
    {
        var clone = new HttpRequestMessage(request.Method, request.RequestUri)
        {
            Content = request.Content,
            Version = request.Version,
        };
        foreach (var header in request.Headers)
            clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
        return clone;
    }

    private async Task<HttpResponseMessage> GetAsyncInternal(string requestUri, HttpCompletionOption completionOption)
    {
        HttpResponseMessage response;
        try
        {
            response = await HttpClient.GetAsync(requestUri, completionOption).ConfigureAwait(false);
        }
        catch (HttpRequestException ex)
        {
            logger.Warn("Can't get async", ex);
            // A failure with no status code maps to the zero value of HttpStatusCode, unless the
            // message mentions 407, which is then treated as a proxy challenge.
            var statusCode = ex.StatusCode.GetValueOrDefault();
            if (!ex.StatusCode.HasValue && ex.Message.Contains("407"))
                statusCode = HttpStatusCode.ProxyAuthenticationRequired;
            response = new HttpResponseMessage(statusCode);
        }
        catch (Exception ex)
        {
            logger.Warn("Can't get async", ex);
            // Any other exception, such as a timeout cancellation, becomes 503 unless its message
            // mentions 407.
            HttpStatusCode statusCode = ex.Message.Contains("407") ? HttpStatusCode.ProxyAuthenticationRequired : HttpStatusCode.ServiceUnavailable;
            response = new HttpResponseMessage(statusCode);
        }


        return response;
    }

    /// <summary>
    /// Returns true only when the code is 407 and the user accepts the credentials dialog. A
    /// missing dialog service or a cancelled dialog returns false, which ends the caller's loop
    /// with the 407 response.
    /// </summary>
    private bool RepeatWithProxyAuthentication(HttpStatusCode code)
    {
        if (HttpStatusCode.ProxyAuthenticationRequired != code)
        {
            logger.Debug("No proxy authentication required");
            return false;
        }

        var dialogService = ServiceLocator.GetInstance<IDialogService>();
        if (dialogService == null)
        {
            logger.Warn("Dialog service not resolved");
            return false;
        }

        var errorMessage = credentialsEntered ? StringResources.InvalidCredentials : string.Empty;
        var vm = new CredentialsDialogVm(StringResources.EnterProxyCredentials, errorMessage);

        logger.Info("Showing credentials dialog");
        var result = dialogService.ShowDialog(vm);

        // Only an exact true result counts as accepted.
        if (result == true)
        {
            var userSettings = ServiceLocator.GetInstance<IUserSettings>();
            // Credentials must be stored before the field is cleared, because the next HttpClient
            // read builds the replacement client from these settings.
            userSettings.ProxyCredentials = vm.Credentials;
            logger.Info("Proxy credentials entered; User name=" + vm.UserName + ".");
            credentialsEntered = true;
            var oldClient = httpClient;
            httpClient = null;
            if (oldClient != null)
            {
                foreach (var header in oldClient.DefaultRequestHeaders)
                    HttpClient.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
                HttpClient.Timeout = oldClient.Timeout;
                oldClient.Dispose();
            }
            return true;
        }

        return false;
    }

    #endregion
}
