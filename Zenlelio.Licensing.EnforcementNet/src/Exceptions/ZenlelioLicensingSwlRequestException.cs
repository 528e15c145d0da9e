/*
 * Raised when sending fails before a response arrives; its message lists the request method and
 * URI, the client's default headers and the content.
 */
using Zenlelio.Licensing.EnforcementNet.Backend;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Zenlelio.Licensing.EnforcementNet.Exceptions
{
    internal class ZenlelioLicensingSwlRequestException
        : ZenlelioLicensingEnforcementNetException
    {
        public ZenlelioLicensingSwlRequestException(Exception ex, HttpRequestMessage request, ISwlClient client)
            : base(ErrorIds.SendHttpRequestFailed, ex, $"{request.Method}: {request.RequestUri}, Header: {FormatHeaders(client.RequestHeaders)}, Content: {request.Content}")
        {
        }


        /// <summary>
        /// Leaves out x-functions-key, matched ignoring case, and joins each header's values with
        /// ", ", so a null collection gives an empty string.
        /// </summary>
        private static string FormatHeaders(IEnumerable<KeyValuePair<string, IEnumerable<string>>>? headers)
        {
            if (headers == null)
            {
                return string.Empty;
            }

            return string.Join(", ", headers
                .Where(header => !string.Equals(header.Key, "x-functions-key", StringComparison.OrdinalIgnoreCase))
                .Select(header => $"{header.Key}: {string.Join(", ", header.Value)}"));
        }
    }
}
