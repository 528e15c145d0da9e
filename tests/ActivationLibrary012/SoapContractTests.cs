/*
 * Checks the SOAP client contract and the library's response wrapper by making one real call per
 * test against a one-shot HttpListener on the loopback address. CallAsync picks a free port,
 * serves a single request on a background task, and returns the SOAPAction header, the element
 * inside the request's SOAP body and the client's result. Each test builds a canned response in
 * the service and types namespaces, then checks the element names, namespaces and order of the
 * request and reads the answer back through the client.
 */
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;
using Zenlelio.Licensing.ActivationLibrary;
using Zenlelio.Licensing.ActivationLibrary.ActivationUtilityService;
using LibraryActivateLicensesResponse = Zenlelio.Licensing.ActivationLibrary.ActivateLicensesResponse;

namespace Zenlelio.Tests.ActivationLibrary012;

// The Activation Utility Service contract, called through a WCF channel against a server on
// 127.0.0.1 that records the request and answers with a fixed SOAP body.
public class SoapContractTests
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Service = "http://activation-service.example/";
    private static readonly XNamespace Types = "http://license.zenlelio.org/";

    private static async Task<(string Action, XElement Body, T Result)> CallAsync<T>(Func<ActivationUtilityServiceSoap, T> call, XElement responseBody)
    {
        // Binding to port 0 lets the OS choose a free port; the listener is stopped right away so
        // the HttpListener below can listen on that same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // The server task handles exactly one request and then ends, so each CallAsync serves only
        // the single call under test.
        var serve = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            // Single throws unless the SOAP body has exactly one child element, the operation
            // wrapper.
            var body = XDocument.Load(context.Request.InputStream).Root!.Element(Soap + "Body")!.Elements().Single();
            // The canned body is wrapped in a SOAP 1.1 envelope, the version BasicHttpBinding
            // speaks.
            var answer = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XElement(Soap + "Body", responseBody)).ToString());
            // text/xml is the content type BasicHttpBinding expects for SOAP 1.1 replies.
            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.OutputStream.WriteAsync(answer);
            // Closing the response sends it and ends the exchange the client is waiting on.
            context.Response.Close();
            return (context.Request.Headers["SOAPAction"], body);
        });

        // SendTimeout limits the client call to 10 seconds, and the WaitAsync calls below add an
        // outer 20-second limit, so a hang fails the test instead of blocking it.
        var binding = new BasicHttpBinding { SendTimeout = TimeSpan.FromSeconds(10) };
        using var factory = new ChannelFactory<ActivationUtilityServiceSoap>(binding, new EndpointAddress($"http://127.0.0.1:{port}/"));
        // The synchronous client call runs on a pool thread so it can be awaited with a timeout;
        // the server task is awaited afterwards, once the exchange is over, to read what it
        // recorded.
        var result = await Task.Run(() => call(factory.CreateChannel())).WaitAsync(TimeSpan.FromSeconds(20));
        var (action, request) = await serve.WaitAsync(TimeSpan.FromSeconds(20));
        return (action, request, result);
    }

    /// <summary>
    /// Builds the Status element in the types namespace with lowercase child names, which the tests
    /// read back as the three status members.
    /// </summary>
    private static XElement Status(bool success, string message, string code) =>
        new(Types + "Status", new XElement(Types + "success", success ? "true" : "false"),
            new XElement(Types + "message", message), new XElement(Types + "flexnetErrorCode", code));

    [Fact]
    public async Task ActivateLicenses_sends_the_request_and_the_library_reads_certificates_and_statuses()
    {
        // The certificate and status lists sit in the types namespace inside a result element in
        // the service namespace; ACT-2 carries a failed status so the two entries can be told
        // apart.
        var responseBody = new XElement(Service + "ActivateLicensesResponse",
            new XElement(Service + "ActivateLicensesResult",
                new XElement(Types + "ActivationResponse", "<response/>"),
                new XElement(Types + "Certificates",
                    new XElement(Types + "CertificateFile", new XElement(Types + "FileName", "a.lic"), new XElement(Types + "FileContent", "INCREMENT f"))),
                new XElement(Types + "Statuses",
                    new XElement(Types + "ActivationStatus", new XElement(Types + "ActivationId", "ACT-1"), Status(true, "ok", "")),
                    new XElement(Types + "ActivationStatus", new XElement(Types + "ActivationId", "ACT-2"), Status(false, "unknown id", "E42")))));

        var (action, body, result) = await CallAsync(
            client => client.ActivateLicenses(new ActivateLicensesRequest { ActivationRequest = "{\"ItemIds\":[\"ACT-1\"]}", Version = "2" }), responseBody);

        // The SOAPAction header arrives in quotes, as SOAP 1.1 sends it, and is the service
        // namespace followed by the operation name.
        Assert.Equal("\"http://activation-service.example/ActivateLicenses\"", action);
        var request = body.Element(Service + "request")!;
        Assert.Equal(Service + "ActivateLicenses", body.Name);
        // Both the order and the namespace of ActivationRequest and Version are checked, since the
        // serialized element order is part of the contract.
        Assert.Equal(["{\"ItemIds\":[\"ACT-1\"]}", "2"], request.Elements().Select(e => e.Value));
        Assert.Equal([Types + "ActivationRequest", Types + "Version"], request.Elements().Select(e => e.Name));

        // The library's ActivateLicensesResponse, aliased to avoid a clash with the generated type
        // of the same name, wraps the client result, and the asserts read it through
        // IActivateLicensesResponse.
        IActivateLicensesResponse response = new LibraryActivateLicensesResponse(result);
        Assert.Equal("<response/>", response.ActivationResponse);
        Assert.Equal(("a.lic", "INCREMENT f"), (response.Certificates.Single().FileName, response.Certificates.Single().FileContent));
        Assert.Equal(["ACT-1", "ACT-2"], response.Statuses.Select(s => s.ActivationId));
        Assert.Equal((false, "unknown id", "E42"), (response.Statuses[1].Status.success, response.Statuses[1].Status.message, response.Statuses[1].Status.flexnetErrorCode));
    }

    [Fact]
    public async Task ReturnLicenses_sends_the_request_xml_and_reads_response_xml_and_status()
    {
        var responseBody = new XElement(Service + "ReturnLicensesResponse",
            new XElement(Service + "ReturnLicensesResult",
                new XElement(Types + "XmlResponse", "<returned/>"), Status(false, "denied", "E7")));

        var (action, body, result) = await CallAsync(
            client => client.ReturnLicenses(new ReturnLicensesRequest { XmlRequest = "<return id=\"F-1\"/>" }), responseBody);

        Assert.Equal("\"http://activation-service.example/ReturnLicenses\"", action);
        // Here the request wrapper holds a single child, XmlRequest, in the types namespace.
        Assert.Equal("<return id=\"F-1\"/>", body.Element(Service + "request")!.Element(Types + "XmlRequest")!.Value);
        // The ReturnLicenses result is read straight from the client, with no library wrapper.
        Assert.Equal("<returned/>", result.XmlResponse);
        Assert.Equal((false, "denied", "E7"), (result.Status.success, result.Status.message, result.Status.flexnetErrorCode));
    }
}
