/*
 * Resolves the manifest file name once, at construction, from settings. A blank name, or one whose
 * extension is not .application or .json, is replaced by the assembly name plus .application; a
 * warning is logged and IsFallback is set.
 */
using Microsoft.Extensions.Logging;
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Abstractions.Services;

namespace Starter.Core.Infrastructure;

internal sealed class ManifestSource : IManifestSource {
    private const string FallbackExtension = ".application";

    private static readonly HashSet<string> _supportedExtensions = [
        ".application",
        ".json"
    ];

    private readonly ISettingsProvider _settingsProvider;
    private readonly ILogger<ManifestSource> _logger;

    public ManifestSource(
        ISettingsProvider settingsProvider,
        ILogger<ManifestSource> logger
    ) {
        // Both fields must be assigned before Resolve runs, because Resolve logs through _logger
        // and reads AssemblyName through _settingsProvider.
        _settingsProvider = settingsProvider;
        _logger = logger;

        ManifestName = Resolve(settingsProvider.ManifestName);
    }

    private string Resolve(string? name) {
        if (string.IsNullOrWhiteSpace(name)) {
            _logger.LogWarning("ManifestName setting is missing or empty");
            IsFallback = true;
            return GetFallbackManifestName();
        }

        var extension = Path.GetExtension(name);

        // The set uses the default ordinal string comparer, so an upper-case .JSON counts as
        // unsupported and triggers the fallback.
        if (_supportedExtensions.Contains(extension) is false) {
            _logger.LogWarning($"ManifestName '{name}' is unsupported");
            IsFallback = true;
            return GetFallbackManifestName();
        }

        return name;
    }

    private string GetFallbackManifestName() {
        // For example, an AssemblyName of Starter gives Starter.application.
        return _settingsProvider.AssemblyName + FallbackExtension;
    }

    public string ManifestName { get; }
    public bool IsFallback { get; private set; }
}
