/*
 * Creates HttpClient instances, wrapping the supplied message handler when one is given and
 * otherwise using the default handler.
 */
using System.Net.Http;

namespace Zenlelio.Micro.SuiteInstaller.Base
{
    public class HttpClientFactory : IHttpClientFactory
    {
        public HttpClient CreateHttpClient(HttpMessageHandler handler = null)
        {
            if (handler != null)
            {
                return new HttpClient(handler);
            }

            return new HttpClient();
        }
    }
}
