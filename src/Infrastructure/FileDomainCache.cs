/*
 * Remembers, for each domain source, the last domain saved for it, in a JSON dictionary file kept
 * in a subfolder named by AssemblyName. Every lookup and every save rereads the file, so nothing
 * is held in memory between calls. A save rewrites the whole file with the new entry merged in.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Abstractions.Services;
using Starter.Core.Infrastructure.Serialization;

namespace Starter.Core.Infrastructure;

/// <summary>
/// Keeps the last working domain of each source in one JSON file in the user's local application
/// data folder.
/// </summary>
internal sealed class FileDomainCache : IDomainCache {
    private const string CacheFileName = "domains.json";

    private readonly IErrorManager _errorManager;
    private readonly string _cacheFilePath;

    public FileDomainCache(ISettingsProvider settingsProvider, IErrorManager errorManager) {
        _errorManager = errorManager;
        _cacheFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            settingsProvider.AssemblyName,
            CacheFileName);
    }

    public bool TryGetDomain(string source, [NotNullWhen(true)] out string? domain) {
        // Never throws, because Read swallows every failure and yields an empty dictionary.
        return Read().TryGetValue(source, out domain);
    }

    public void SaveDomain(string source, string domain) {
        // A failed write is logged by the error manager and not rethrown.
        _errorManager.Guard(() => {
            var domains = Read();
            domains[source] = domain;
            Directory.CreateDirectory(Path.GetDirectoryName(_cacheFilePath)!);
            File.WriteAllText(_cacheFilePath,
                JsonSerializer.Serialize(domains, DictionarySerializerContext.Default.DictionaryStringString));
        });
    }

    /// <summary>
    /// A missing, unreadable or malformed file, or a JSON null, reads as empty, so the next save
    /// replaces it with just its own entry.
    /// </summary>
    private Dictionary<string, string> Read() {
        try {
            return JsonSerializer.Deserialize(File.ReadAllText(_cacheFilePath),
                DictionarySerializerContext.Default.DictionaryStringString) ?? new();
        }
        catch (Exception) {
            return new();
        }
    }
}
