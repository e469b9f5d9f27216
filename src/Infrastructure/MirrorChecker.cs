/*
 * Reads a mirror's statistics from a URL as JSON through the REST client, using source-generated
 * metadata for MirrorStatContract. Its result is whatever IRestClient.Get returns, null included.
 */
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Models;
using Starter.Core.Models.Serialization;

namespace Starter.Core.Infrastructure;

internal sealed class MirrorChecker : IMirrorChecker {
    private readonly IRestClient _restClient;

    public MirrorChecker(IRestClient restClient) {
        _restClient = restClient;
    }

    public Task<MirrorStatContract?> GetMirrorStat(string url) {
        return _restClient.Get(url, MirrorStatSerializerContext.Default.MirrorStatContract);
    }
}
