/*
 * Wraps one HttpClient configured once at construction with the base address, timeout and two
 * default headers sent on every request. SendAsync passes through, and Send blocks the caller on
 * the same asynchronous call.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;


namespace Zenlelio.Licensing.EnforcementNet.Backend
{
    internal class SwlClient
        : ISwlClient
    {
        private readonly HttpClient _HttpClient = new HttpClient();


        public SwlClient(ISwlClient.Configuration config)
        {
            _HttpClient.BaseAddress = config.RootUri;
            _HttpClient.Timeout = config.Timeout;
            // RequestHeaders exposes this same collection. ZenlelioLicensingSwlRequestException
            // reads it to describe failures and leaves out x-functions-key.
            _HttpClient.DefaultRequestHeaders.Add("x-functions-key", config.FunctionKey);
            _HttpClient.DefaultRequestHeaders.Add("api-Version", config.ApiVersion);
        }


        public HttpRequestHeaders RequestHeaders
        {
            get
            {
                return _HttpClient.DefaultRequestHeaders;
            }
        }


        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage message)
        {
            return await _HttpClient.SendAsync(message);
        }


        public HttpResponseMessage Send(HttpRequestMessage message)
        {
            // GetAwaiter().GetResult() blocks the thread and surfaces the original exception
            // rather than an AggregateException.
            return _HttpClient.SendAsync(message).GetAwaiter().GetResult();
        }
    }
}
