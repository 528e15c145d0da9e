using System.Text.Json;

namespace Zenlelio.Licensing.Data.Constants
{
    /// <summary>
    /// Serializer options shared by the licence service's JSON: camel-case names, read without
    /// regard to case.
    /// </summary>
    public static class JsonConstants
    {
        public static JsonSerializerOptions JsonSerializerOptions { get; } = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
        };
    }
}
