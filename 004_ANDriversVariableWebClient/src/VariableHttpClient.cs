/*
 * Wraps a supplied HttpClient so that requests sent through it carry the given base address and
 * API key header. It offers a bare GET against the base address and a JSON POST to a fixed
 * relative collection-event path. The constructor must run before either send, and disposing the
 * wrapper also disposes the wrapped client.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace AN.Drivers.Variable.WebClient
{
    public sealed class VariableHttpClient : IVariableHttpClient, IDisposable
    {
        public static readonly string API_KEY_HEADER_NAME = "x-api-key";

        private readonly HttpClient _client;

        public VariableHttpClient(HttpClient client, Uri baseAddress, string apiKey)
        {
            if (apiKey == null)
                throw new ArgumentNullException(nameof(apiKey));

            if (baseAddress == null)
                throw new ArgumentNullException(nameof(baseAddress));

            _client = client ?? throw new ArgumentNullException(nameof(client));
            _client.BaseAddress = baseAddress;
            // Default headers travel with every later request sent through this shared client
            // instance.
            _client.DefaultRequestHeaders.Add(API_KEY_HEADER_NAME, apiKey);
        }

        public async Task<HttpResponseMessage> SendGetAsync()
        {
            // With no RequestUri set, the request targets the base address itself.
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get
            };

            var response = await _client.SendAsync(request);

            return response;
        }

        public async Task<HttpResponseMessage> SendDataAsync(string json)
        {
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri("v1/collection_event", UriKind.Relative),
                Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json")
            };

            var response = await _client.SendAsync(request);

            return response;
        }

        public void Dispose()
        {
            // The injected client is disposed here too, so callers must not reuse it afterward.
            _client?.Dispose();
        }
    }
}
