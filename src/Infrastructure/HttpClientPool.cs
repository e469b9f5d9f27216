using System.Collections.Concurrent;
using Starter.Core.Abstractions.Infrastructure;

namespace Starter.Core.Infrastructure;

/// <summary>
/// Reuses returned clients and makes a new one when none is free.
/// </summary>
internal sealed class HttpClientPool : IHttpClientPool {
    private readonly ConcurrentBag<HttpClient> _clients = new();

    public HttpClient Rent() {
        return _clients.TryTake(out var client)
            ? client
            : new HttpClient { Timeout = TimeSpan.FromSeconds(Constants.DefaultTimeoutSeconds) };
    }

    public void Return(HttpClient client) {
        _clients.Add(client);
    }
}
