/*
 * Runs SwlBackend against a local HttpListener on loopback. The listener records each request and
 * answers every one with the status and body last given to Reply. Each test sets the reply, calls
 * one backend method, then checks the thrown exception and the single recorded request: method,
 * path, headers and body. The unreachable cases use a loopback port that was opened and closed
 * again, so nothing listens on it.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Zenlelio.Licensing.Data.Exceptions;
using Zenlelio.Licensing.Data.TransferObjects;
using Zenlelio.Licensing.EnforcementNet.Backend;
using Zenlelio.Licensing.EnforcementNet.Exceptions;
using Location = Zenlelio.Licensing.EnforcementNet.Backend.SwlClientFactory.SwlLocation;

namespace Zenlelio.Tests.Licensing002;

/// <summary>
/// SwlBackend against a licence server stand-in on 127.0.0.1 that refuses every request.
/// </summary>
public class SwlBackendTests : IDisposable
{
    private const string FunctionKey = "test-function-key";
    /// <summary>
    /// One listener per test instance; Dispose closes it.
    /// </summary>
    private readonly RefusingLicenceServer server = new();

    public void Dispose() => server.Dispose();

    /// <summary>
    /// Only Europe is mapped, to the listener's root; requests time out after ten seconds.
    /// </summary>
    private SwlBackend CreateBackend(Uri root) =>
        new(new SwlClientFactory(new Dictionary<Location, Uri> { { Location.Europe, root } }, FunctionKey, TimeSpan.FromSeconds(10)));

    [Fact]
    public async Task ProcessSigned_RefusedByServer_ThrowsTheServersErrorAfterSendingTheSignedRequest()
    {
        // The error object's code and message become the exception's ErrorCode and Message.
        server.Reply(HttpStatusCode.Forbidden, """{"error":{"code":"05-0007","message":"Activation refused"}}""");
        var request = new SignedMessage { Data = "{}", DataType = "ActivationRequest", Signature = [1, 2, 3] };

        var e = await Assert.ThrowsAsync<ZenlelioLicensingException>(
            () => CreateBackend(server.Root).ProcessSigned(request, Location.Europe));

        Assert.Equal("05-0007", e.ErrorCode);
        Assert.Equal("Activation refused", e.Message);
        // Exactly one request arrived, so a refusal is not retried.
        var received = Assert.Single(server.Requests);
        Assert.Equal("POST /api/license/processsigned", $"{received.Method} {received.Path}");
        Assert.Equal(FunctionKey, received.Headers["x-functions-key"]);
        // This endpoint is called with api-Version 1.0, while activatableItems uses 2.0.
        Assert.Equal("1.0", received.Headers["api-Version"]);
        Assert.Contains("\"dataType\":\"ActivationRequest\"", received.Body);
        // The byte array signature travels as a base64 string, with camelCase property names.
        Assert.Contains("\"signature\":\"AQID\"", received.Body);
    }

    [Fact]
    public async Task GetActivatableItems_DropsBlankQueryValuesAndUsesApiV2()
    {
        server.Reply(HttpStatusCode.Forbidden, """{"error":{"code":"05-0001","message":"Not entitled"}}""");

        await Assert.ThrowsAsync<ZenlelioLicensingException>(
            () => CreateBackend(server.Root).GetActivatableItems(["ITEM-1"], "", true, false));

        var received = Assert.Single(server.Requests);
        // The empty second argument is dropped from the query entirely, and the two flags appear
        // as bool.ToString text, True and False.
        Assert.Equal("/api/license/activatableItems?includeFnpTrustedStorage=True&includeLease=False", received.Path);
        Assert.Equal("2.0", received.Headers["api-Version"]);
        // The item ids are posted as a JSON array in the body.
        Assert.Equal("""["ITEM-1"]""", received.Body);
    }

    [Fact]
    public async Task Unauthorized_ThrowsAuthenticationException()
    {
        // A 401 with an empty body is enough to raise the authentication exception.
        server.Reply(HttpStatusCode.Unauthorized, "");

        var e = await Assert.ThrowsAsync<ZenlelioLicensingAuthenticationException>(
            () => CreateBackend(server.Root).RequestPermissionTicket("ACT-1", Location.Europe));

        Assert.Equal(ErrorIds.UnauthorizedAuthentication.ToErrorCodeString(), e.ErrorCode);
        // Requesting a permission ticket goes to the initrevocate path of the given activation id.
        Assert.Equal("/api/license/ACT-1/initrevocate", Assert.Single(server.Requests).Path);
    }

    [Fact]
    public async Task RefusalWithoutJsonBody_ThrowsResponseExceptionWithTheContent()
    {
        // A body that is not JSON gives a response exception that carries the raw content.
        server.Reply(HttpStatusCode.ServiceUnavailable, "service down");

        var e = await Assert.ThrowsAsync<ZenlelioLicensingSwlResponseException>(
            () => CreateBackend(server.Root).SubmitRevokationProof("ACT-1", new RevocationProofItem { Revocation = "proof" }));

        Assert.Contains("service down", e.Message);
    }

    [Fact]
    public async Task CheckConnection_IsFalseWhenRefusedOrUnreachable()
    {
        server.Reply(HttpStatusCode.ServiceUnavailable, "");

        // A 503 makes CheckConnection return false instead of throwing.
        Assert.False(await CreateBackend(server.Root).CheckConnection());
        Assert.Equal("/api/getsystemstatus", Assert.Single(server.Requests).Path);
        // An unreachable host is also reported as false.
        Assert.False(await CreateBackend(ClosedPortRoot()).CheckConnection());
    }

    [Fact]
    public async Task Unreachable_ThrowsRequestExceptionWithoutTheFunctionKey()
    {
        // A refused connection is wrapped in a request exception. Its message names the path and
        // the api-Version header but leaves out the function key.
        var e = await Assert.ThrowsAsync<ZenlelioLicensingSwlRequestException>(
            () => CreateBackend(ClosedPortRoot()).ProcessSigned(new SignedMessage(), Location.Europe));

        Assert.Contains("api/license/processsigned", e.Message);
        Assert.Contains("api-Version: 1.0", e.Message);
        Assert.DoesNotContain(FunctionKey, e.Message);
        Assert.IsAssignableFrom<HttpRequestException>(e.InnerException);
    }

    private static Uri ClosedPortRoot()
    {
        // Port 0 lets the system choose a free port; stopping the listener frees it again.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return new Uri($"http://127.0.0.1:{port}/");
    }

    /// <summary>
    /// Licence server stand-in: records each request and answers with the refusal it was given.
    /// </summary>
    private sealed class RefusingLicenceServer : IDisposable
    {
        public record Request(string Method, string Path, Dictionary<string, string> Headers, string Body);

        private readonly HttpListener listener = new();
        /// <summary>
        /// Until Reply is called, every request is answered 403 with an empty body.
        /// </summary>
        private HttpStatusCode status = HttpStatusCode.Forbidden;
        private string body = "";

        public List<Request> Requests { get; } = [];
        public Uri Root { get; }

        public RefusingLicenceServer()
        {
            // The root gets a free loopback port the same way as the unreachable cases.
            Root = ClosedPortRoot();
            listener.Prefixes.Add(Root.ToString());
            listener.Start();
            // The serving loop runs in the background and ends when the listener is closed.
            _ = Task.Run(Serve);
        }

        /// <summary>
        /// Both values are set in one tuple assignment and apply to every later request.
        /// </summary>
        public void Reply(HttpStatusCode replyStatus, string replyBody) => (status, body) = (replyStatus, replyBody);

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once the listener is closed, and returning ends the loop.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }

                using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                // The headers are copied by name, so the tests can look them up after the context
                // is gone.
                var headers = context.Request.Headers.AllKeys.ToDictionary(k => k!, k => context.Request.Headers[k]!);
                var request = new Request(context.Request.HttpMethod, context.Request.RawUrl!, headers, await reader.ReadToEndAsync());
                // Requests are added on a pool thread while the test thread reads the list.
                lock (Requests)
                {
                    Requests.Add(request);
                }

                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = (int)status;
                // The length is set before writing, so the client gets a complete body, even an
                // empty one.
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
