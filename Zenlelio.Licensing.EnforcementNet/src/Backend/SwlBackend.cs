/*
 * Wraps the licensing server's HTTP API. Each public method builds a request with an optional JSON
 * body and query string, picks a server location and client id from SwlClientFactory, and sends it
 * through one shared chain. SendAsync turns transport failures into a timeout or request
 * exception. GetResponseMessageContent lets only 200 OK through, and its helper first rejects
 * bodies that carry an error envelope. DeserializeResponseContent then unwraps the Data of a
 * Response<T> and treats a missing value as a failure. CheckConnection is the only call that
 * returns false instead of throwing, and the injected factory is the only state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Zenlelio.Licensing.Data;
using Zenlelio.Licensing.Data.Constants;
using Zenlelio.Licensing.Data.Exceptions;
using Zenlelio.Licensing.Data.TransferObjects;
using Zenlelio.Licensing.Data.TransferObjects.V2;
using Zenlelio.Licensing.EnforcementNet.Exceptions;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

namespace Zenlelio.Licensing.EnforcementNet.Backend
{
    internal class SwlBackend
    {
        /// <summary>
        /// Hands out an HTTP client for each server location and client id; every request here,
        /// including the error reporting in SendAsync, goes through it.
        /// </summary>
        private readonly SwlClientFactory _HttpClients;


        public SwlBackend(SwlClientFactory clients)
        {
            _HttpClients = clients;
        }


        /// <summary>
        /// Any exception, including a timeout, yields false. Unlike GetResponseMessageContent,
        /// which accepts only 200, IsSuccessStatusCode accepts any 2xx status.
        /// </summary>
        public async Task<bool> CheckConnection()
        {
            try
            {
                // Sends no body, and always goes to the Europe location with the default client.
                var httpMessage = CreateRequest(HttpMethod.Get, "api/getsystemstatus");

                var responseMessage = await _HttpClients
                    .GetClient(SwlClientFactory.SwlLocation.Europe, SwlClientFactory.HttpClientId.Default)
                    .SendAsync(httpMessage);

                return responseMessage.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// The item ids travel as the JSON body and the options go in the query string. The server
        /// location is derived from the item ids, and the ApiV2 client is used.
        /// </summary>
        public async Task<GetActivatableItemsResponse> GetActivatableItems(List<string> itemIds, string deviceName, bool includeFnpTrustedStorage, bool includeLease)
        {
            // The bools become "True" or "False" through ToString. A null or blank deviceName is
            // dropped by GetUriWithQueryString.
            var queryStringParams = new Dictionary<string, string>
            {
                { "deviceName", deviceName },
                { "includeFnpTrustedStorage", includeFnpTrustedStorage.ToString() },
                { "includeLease", includeLease.ToString() },
            };
            var requestUri = GetUriWithQueryString("api/license/activatableItems", queryStringParams);
            var httpMethod = HttpMethod.Post;
            var targetLocation = SwlClientFactory.GetServerLocationFromList(itemIds);

            var httpMessage = CreateRequest(httpMethod, requestUri, itemIds);

            return await Send<GetActivatableItemsResponse>(httpMessage, targetLocation, SwlClientFactory.HttpClientId.ApiV2);
        }


        /// <summary>
        /// The caller picks the location, and the ApiV1 client applies because no client id is
        /// passed.
        /// </summary>
        public async Task<SignedMessage> ProcessSigned(SignedMessage message, SwlClientFactory.SwlLocation location)
        {
            const string requestUri = "api/license/processsigned";

            var httpMessage = CreateRequest(HttpMethod.Post, requestUri, message);

            return await Send<SignedMessage>(httpMessage, location);
        }


        /// <summary>
        /// The response body is still checked for status and error envelope but is then discarded.
        /// The location comes from the proof item's product key.
        /// </summary>
        public async Task SubmitRevokationProof(string activationId, RevocationProofItem revocationProofItem)
        {
            // Under standard relative URI rules, a leading slash resolves from the host root of
            // the client's base address, while routes without one resolve against its path.
            var requestUri = $"/api/license/{activationId}/revocate";

            var httpMessage = CreateRequest(HttpMethod.Post, requestUri, revocationProofItem);

            await Send(httpMessage, SwlClientFactory.GetServerLocation(revocationProofItem.ProductKey), SwlClientFactory.HttpClientId.ApiV2);
        }


        /// <summary>
        /// The friendly name and customer come from the configuration, and the call uses the ApiV3
        /// client with the V3_0 response type.
        /// </summary>
        public async Task<AssociateFingerprintResponse_V3_0> AssignFingerprint(List<string> itemIDs, string fingerprint, ScpConfiguration configuration)
        {
            var inputObject = new AssociateFingerprintRequestItem
            {
                Fingerprint = fingerprint,
                FriendlyName = configuration.FingerPrintFriendlyName,
                ItemIds = itemIDs,
                Customer = configuration.CustomerId,
            };

            var httpMessage = CreateRequest(HttpMethod.Post, "/api/license/assign", inputObject);
            var serverLocation = SwlClientFactory.GetServerLocationFromList(itemIDs);

            return await Send<AssociateFingerprintResponse_V3_0>(httpMessage, serverLocation, SwlClientFactory.HttpClientId.ApiV3);
        }


        /// <summary>
        /// Sends the same shape as assign but without fingerprint or customer, using the ApiV1
        /// client.
        /// </summary>
        public async Task<DeassignFingerprintResponse> DeassignFingerprint(List<string> itemIds, ScpConfiguration configuration)
        {
            var inputObject = new DeassignFingerprintRequestItem
            {
                FriendlyName = configuration.FingerPrintFriendlyName,
                ItemIds = itemIds,
            };

            var httpMessage = CreateRequest(HttpMethod.Post, "/api/license/deassign", inputObject);
            var serverLocation = SwlClientFactory.GetServerLocationFromList(itemIds);

            return await Send<DeassignFingerprintResponse>(httpMessage, serverLocation, SwlClientFactory.HttpClientId.ApiV1);
        }


        public async Task<string[]> RequestPermissionTicket(string activationId, SwlClientFactory.SwlLocation location)
        {
            var requestUri = $"api/license/{activationId}/initrevocate";

            // The empty string is serialized, so the body is the two-character JSON string ""
            // rather than an empty body.
            var httpMessage = CreateRequest(HttpMethod.Post, requestUri, "");

            return await Send<string[]>(httpMessage, location, SwlClientFactory.HttpClientId.ApiV2);
        }


        /// <summary>
        /// Example: deviceName "PC 1", True, False gives
        /// "api/license/activatableItems?deviceName=PC%201&amp;includeFnpTrustedStorage=True&amp;includeLease=False".
        /// The Any check runs before the blank filter, so a dictionary whose values are all blank
        /// yields the path followed by a lone "?".
        /// </summary>
        private static string GetUriWithQueryString(string requestUri, Dictionary<string, string> queryStringParams)
        {
            if (!queryStringParams.Any())
            {
                return requestUri;
            }

            var queryString = string.Join("&", queryStringParams
                .Where(param => !string.IsNullOrWhiteSpace(param.Value))
                .Select(param => $"{param.Key}={Uri.EscapeDataString(param.Value)}"));
            return $"{requestUri}?{queryString}";
        }


        private HttpRequestMessage CreateRequest<TObjectRequest>(HttpMethod httpMethod, string targetUrl, TObjectRequest content)
        {
            // Uses the shared JSON options, so property naming matches what
            // DeserializeResponseContent expects back.
            var json = JsonSerializer.Serialize(content, JsonConstants.JsonSerializerOptions);
            var requestContent = new StringContent(json, Encoding.UTF8, "application/json");

            var httpMessage = new HttpRequestMessage(httpMethod, targetUrl) { Content = requestContent };

            return httpMessage;
        }

        /// <summary>
        /// Overload without a body, used for the GET status probe.
        /// </summary>
        private HttpRequestMessage CreateRequest(HttpMethod httpMethod, string targetUrl)
        {
            var httpMessage = new HttpRequestMessage(httpMethod, targetUrl);

            return httpMessage;
        }


        /// <summary>
        /// When clientId is omitted it defaults to ApiV1. Send, status check, envelope check and
        /// Data unwrap run in that order; a failure at any step throws and skips the rest.
        /// </summary>
        private async Task<TObjectResponse> Send<TObjectResponse>(HttpRequestMessage request, SwlClientFactory.SwlLocation location, SwlClientFactory.HttpClientId clientId = SwlClientFactory.HttpClientId.ApiV1)
            where TObjectResponse : class
        {
            var httpResponse = await SendAsync(request, clientId, location);
            var responseContent = await GetResponseMessageContent(httpResponse);

            return DeserializeResponseContent<TObjectResponse>(responseContent);
        }

        /// <summary>
        /// Runs the same status and error envelope checks as the generic overload but never unwraps
        /// Data, so an empty 200 body passes.
        /// </summary>
        private async Task Send(HttpRequestMessage request, SwlClientFactory.SwlLocation location, SwlClientFactory.HttpClientId clientId = SwlClientFactory.HttpClientId.ApiV1)
        {
            var httpResponse = await SendAsync(request, clientId, location);

            var _ = await GetResponseMessageContent(httpResponse);
        }


        /// <summary>
        /// HttpClient raises TaskCanceledException when its Timeout elapses, so that case maps to
        /// the timeout exception. Every other failure is wrapped together with the request and the
        /// client's default headers, which are looked up again here.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, SwlClientFactory.HttpClientId clientId, SwlClientFactory.SwlLocation location)
        {
            try
            {
                var httpResponse = await _HttpClients.GetClient(location, clientId).SendAsync(request);

                return httpResponse;
            }
            catch (TaskCanceledException)
            {
                throw new ZenlelioLicensingRequestTimeoutException();
            }
            catch (Exception ex)
            {
                throw new ZenlelioLicensingSwlRequestException(ex, request, _HttpClients.GetClient(location, clientId));
            }
        }


        private async Task<string> GetResponseMessageContent(HttpResponseMessage httpResponseMessage)
        {
            // The body is read before the status is inspected so it can go into the error message.
            // Its error envelope is checked first, so a body with an Error throws
            // ZenlelioLicensingException even on a 401.
            var responseMessage = await GetHttpResponseContent(httpResponseMessage.Content);

            switch (httpResponseMessage.StatusCode)
            {
                // Only exactly 200 passes; 201 or 204 fall to the default branch and throw.
                case System.Net.HttpStatusCode.OK:
                    return responseMessage;

                case System.Net.HttpStatusCode.Unauthorized:
                    throw new ZenlelioLicensingAuthenticationException();

                default:
                    throw new ZenlelioLicensingSwlResponseException($"HTTP Status: {httpResponseMessage.StatusCode} - {httpResponseMessage.ReasonPhrase}, Content {responseMessage}");
            }
        }


        private async Task<string> GetHttpResponseContent(HttpContent httpContent)
        {
            var content = await httpContent.ReadAsStringAsync();

            // An empty body skips all checks and is returned as "", which
            // DeserializeResponseContent later rejects.
            if (!string.IsNullOrEmpty(content))
            {
                try
                {
                    // A body of JSON null deserializes to null and throws the response exception
                    // carrying the raw content.
                    var response = JsonSerializer.Deserialize<Response>(content, JsonConstants.JsonSerializerOptions) ??
                        throw new ZenlelioLicensingSwlResponseException(content);

                    if (response.Error != null)
                    {
                        // ZenlelioLicensingException is not a JsonException, so it passes through
                        // the catch unchanged.
                        throw new ZenlelioLicensingException(response.Error);
                    }
                }
                catch (JsonException exception)
                {
                    // A body that isn't valid JSON for Response is rethrown with the raw text and
                    // the parse error as inner exception.
                    throw new ZenlelioLicensingSwlResponseException(content, exception);
                }
            }

            return content;
        }


        /// <summary>
        /// Example: a body whose Data is missing or null, or the literal null, throws the response
        /// exception with the raw content. Malformed JSON is wrapped the same way, with the parse
        /// error inside.
        /// </summary>
        private static T DeserializeResponseContent<T>(string content)
            where T : class
        {
            try
            {
                var responseObj = JsonSerializer.Deserialize<Response<T>>(content, JsonConstants.JsonSerializerOptions);
                T? data = responseObj is not null ? responseObj.Data : null;

                if (data is null)
                {
                    throw new ZenlelioLicensingSwlResponseException(content);
                }

                return data;
            }
            catch (JsonException exception)
            {
                throw new ZenlelioLicensingSwlResponseException(content, exception);
            }
        }
    }
}
