/*
 * Serilog sink that posts each event as a flat JSON object of strings to a remote log endpoint,
 * using Basic authentication and a short timeout. It stays inactive until InitHost sets the server
 * URL. Emit then builds the payload on the calling thread and sends it on a background task whose
 * failures are ignored.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Serilog.Core;
using Serilog.Events;
using Starter.Core.Abstractions.Logging;
using Starter.Core.Abstractions.Services;
using Starter.Core.Infrastructure.Serialization;

namespace Starter.Core.Logging.Sinks;

public sealed class ElasticSink : ILogEventSink, IRemoteLogStash {
    public bool IsInited { get; private set; }
    public string? LogServer { get; private set; }

    private string ServiceName { get; }
    private string HttpHeader { get; }
    private string IndexName { get; }
    
    private readonly string _indexPrefix = "starter";

    private readonly HttpClient _httpClient;

    public ElasticSink(ISettingsProvider settingsProvider) {
        ServiceName = "ClickOnceStarter";
        HttpHeader = FormatAuthHeader("<LOG_USER>:<LOG_PASSWORD>");
        // A LogsIndexName of prod with surrounding spaces gives starter-prod; a blank or missing
        // name gives starter.
        IndexName = string.IsNullOrWhiteSpace(settingsProvider.LogsIndexName)
            ? _indexPrefix
            : _indexPrefix + "-" + settingsProvider.LogsIndexName.Trim();
        _httpClient = new HttpClient {
            Timeout = TimeSpan.FromMilliseconds(800)
        };
    }

    public void InitHost(string domain) {
        // Also sets IsInited, which SerilogSettings reads to route events here and to stop file
        // logging unless it is forced.
        LogServer = "https://"+domain+"/log/ClientsSoft";
        IsInited = true;
    }

    public void Emit(LogEvent logEvent) {
        if (string.IsNullOrEmpty(LogServer)) return;

        var json = new Dictionary<string, string> {
            { "Message", logEvent.MessageTemplate.Render(logEvent.Properties) },
            { "ServiceName", ServiceName },
            { "indexname", IndexName },
            { "LogLevel", logEvent.Level.ToString() }
        };

        if (logEvent.Exception != null) {
            json.Add("Exception", logEvent.Exception.ToString());
        }

        // Event properties are added only under keys not yet used, so a property named Message or
        // LogLevel cannot overwrite the fixed fields. Values use their rendered form, with strings
        // still in quotes.
        foreach (var pair in logEvent.Properties) {
            if (json.ContainsKey(pair.Key) is false) {
                json.Add(pair.Key, pair.Value.ToString());
            }
        }

        string jsonString = JsonSerializer.Serialize(json,
            DictionarySerializerContext.Default.DictionaryStringString);

        // Fire-and-forget keeps Emit from blocking on the network; the 800 ms client timeout
        // bounds each send.
        _ = Task.Run(() => SendMessage(jsonString));
    }

    private async Task SendMessage(string json) {
        try {
            using var request = new HttpRequestMessage(HttpMethod.Post, LogServer) {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };

            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", HttpHeader);
            // The response is disposed without checking its status, so an entry the server rejects
            // is dropped without any report.
            using var response = await _httpClient.SendAsync(request);
        }
        catch {
            // ignored
        }
    }

    private static string FormatAuthHeader(string source) {
        // Encodes the credential pair as ISO-8859-1 bytes and then as Base64, the form a Basic
        // authorization header carries.
        return Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(source));
    }
}
