// Stand-in for the PSM runtime: replaces the helper that turns scoreboard requests into JSON
// requests and reads JSON replies, with System.Text.Json. The requests reach no server.

using System;
using System.Text.Json;
using Sce.PlayStation.Core.Services;

namespace Sce.PlayStation.HighLevel.JsonHelper
{
    public static class JsonHelper
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        private static string applicationToken;

        public static void Initialize(string appToken)
        {
            applicationToken = appToken ?? throw new ArgumentNullException(nameof(appToken));
        }

        public static NetworkRequest CreateRequest(NetworkGetRequestData data)
        {
            return Create(data);
        }

        public static NetworkRequest CreateRequest(NetworkSetRequestData data)
        {
            return Create(data);
        }

        /// <summary>Reads a JSON reply; throws JsonException when it is not JSON.</summary>
        public static NetworkResponseData Parse(string json)
        {
            return JsonSerializer.Deserialize<NetworkResponseData>(json, options);
        }

        private static NetworkRequest Create<T>(T data)
        {
            if (applicationToken == null)
                throw new InvalidOperationException("JsonHelper.Initialize was not called");
            return new NetworkRequest(JsonSerializer.Serialize(data, options));
        }
    }
}
