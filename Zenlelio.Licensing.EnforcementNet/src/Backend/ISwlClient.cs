using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;


namespace Zenlelio.Licensing.EnforcementNet.Backend
{
    /// <summary>
    /// An HTTP client of the licence service for one location and API version.
    /// </summary>
    internal interface ISwlClient
    {
        HttpRequestHeaders RequestHeaders { get; }

        Task<HttpResponseMessage> SendAsync(HttpRequestMessage message);


        /// <summary>
        /// Base address, timeout, function key (authorization) and API version of a client.
        /// </summary>
        internal class Configuration
        {
            public Uri RootUri { get; set; }

            public TimeSpan Timeout { get; set; }

            public string FunctionKey { get; set; }

            public string ApiVersion { get; set; }
        }
    }
}
