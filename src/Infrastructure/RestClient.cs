/*
 * Sends GET requests and returns either the body text or an object deserialized from JSON. Each
 * RestClient owns one HttpClient with Brotli decompression and the default timeout. Any failure,
 * including a non-success status, is logged with the URL and turned into null or default instead
 * of being thrown.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Logging;
using Microsoft.Extensions.Logging;
using System.Net;

namespace Starter.Core.Infrastructure;

internal class RestClient : IRestClient {
    private readonly ILogger<RestClient> _logger;
    private readonly HttpClient _httpClient;

    public RestClient(ILogger<RestClient> logger) {
        _logger = logger;

        var handler = new HttpClientHandler {
            AutomaticDecompression = DecompressionMethods.Brotli
        };
        _httpClient = new HttpClient(handler) {
            Timeout = TimeSpan.FromSeconds(Constants.DefaultTimeoutSeconds)
        };
    }

    /// <summary>
    /// new Uri(url) runs inside the try, so a malformed URL is logged and returns null, the same as
    /// a network error.
    /// </summary>
    public async Task<string?> GetString(string url) {
        try {
            var request = new HttpRequestMessage {
                Method = HttpMethod.Get,
                RequestUri = new Uri(url)
            };
            var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            // Throws on a non-2xx status, so the catch below treats HTTP errors the same way as
            // transport errors.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
        catch (Exception e) {
            _logger.ReportError(e, LogParam.Of(LogPName.UrlRequest, url));
            return null;
        }
    }

    public async Task<T?> Get<T>(string url, JsonTypeInfo<T> jsonType) {
        try {
            var response = await _httpClient.GetAsync(url).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Uses the supplied type metadata instead of reflection. A body of JSON null also
            // yields default.
            return JsonSerializer.Deserialize<T>(content, jsonType);
        }
        catch (Exception e) {
            _logger.ReportError(e, LogParam.Of(LogPName.UrlRequest, url));
            return default;
        }
    }
}
