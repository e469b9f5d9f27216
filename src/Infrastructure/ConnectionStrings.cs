/*
 * Builds the remote storage URL from a template of https plus a domain placeholder, extended with
 * the configured relative source when one is set. The domain replacement service fills in the
 * placeholder each time RemoteStorage is read.
 */
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Abstractions.Services;

namespace Starter.Core.Infrastructure;

internal sealed class ConnectionStrings : IConnectionStrings {
    private const string ReplacementToken = "[domain]";
    private readonly IDomainReplacement _domainReplacement;

    private readonly string _remoteStorageTemplate = "https://[domain]/";

    public ConnectionStrings(IDomainReplacement domainReplacement, ISettingsProvider settingsProvider) {
        _domainReplacement = domainReplacement;

        if (string.IsNullOrEmpty(settingsProvider.RelativeSource) is false)
            _remoteStorageTemplate += settingsProvider.RelativeSource;
    }

    /// <summary>
    /// The URL is rebuilt on every read, so it reflects whatever the replacement service returns at
    /// that moment.
    /// </summary>
    public string RemoteStorage => _domainReplacement.ConstructUrl(_remoteStorageTemplate, ReplacementToken);
}
