using System;
using System.Collections.Generic;
using System.Linq;


namespace Zenlelio.Licensing.EnforcementNet.Backend
{
    /// <summary>
    /// Holds one licence service client per server location and API version, and chooses the
    /// location for product keys.
    /// </summary>
    internal class SwlClientFactory
    {
        /// <summary>
        /// Where a licence service runs.
        /// </summary>
        public enum SwlLocation
        {
            Europe,
        }


        /// <summary>
        /// The API version a client sends (Default: the version-less system calls).
        /// </summary>
        public enum HttpClientId
        {
            Default,
            ApiV1,
            ApiV2,
            ApiV3,
        }


        private static readonly TimeSpan _REQUEST_TIMEOUT = TimeSpan.FromSeconds(30);

        private readonly Dictionary<(SwlLocation, HttpClientId), ISwlClient> _Clients = new();


        /// <summary>
        /// Creates the clients for the given service addresses, one per location.
        /// </summary>
        public SwlClientFactory(IReadOnlyDictionary<SwlLocation, Uri> rootUris, string functionKey, TimeSpan timeout)
        {
            foreach (var (location, rootUri) in rootUris)
            {
                foreach (var clientId in Enum.GetValues<HttpClientId>())
                {
                    _Clients[(location, clientId)] = new SwlClient(new ISwlClient.Configuration
                    {
                        RootUri = rootUri,
                        Timeout = timeout,
                        FunctionKey = functionKey,
                        ApiVersion = clientId == HttpClientId.Default ? "1.0" : $"{(int)clientId}.0",
                    });
                }
            }
        }


        /// <summary>
        /// The clients of the environment's licence service; the authorization key is sent as
        /// function key.
        /// </summary>
        public static SwlClientFactory CreateLocatedClients(SwlEnvironment environment, string? authorizationKey)
        {
            var rootUri = environment == SwlEnvironment.Dev
                ? new Uri("https://licensing-dev.zenlelio.example/")
                : new Uri("https://licensing.zenlelio.example/");

            return new SwlClientFactory(
                new Dictionary<SwlLocation, Uri> { { SwlLocation.Europe, rootUri } },
                authorizationKey ?? string.Empty,
                _REQUEST_TIMEOUT);
        }


        public ISwlClient GetClient(SwlLocation location, HttpClientId clientId)
        {
            return _Clients[(location, clientId)];
        }


        /// <summary>
        /// All product keys are served from Europe; a missing key leaves it at that default.
        /// </summary>
        public static SwlLocation GetServerLocation(string? productKey)
        {
            return SwlLocation.Europe;
        }


        /// <summary>
        /// The location of the first key; the keys of one request are expected to share it.
        /// </summary>
        public static SwlLocation GetServerLocationFromList(List<string> productKeys)
        {
            return GetServerLocation(productKeys.FirstOrDefault());
        }
    }
}
