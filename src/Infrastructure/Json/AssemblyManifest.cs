/*
 * Deserialization target for the JSON assembly manifest: package metadata plus two path-keyed file
 * maps, the second used only from manifest version 1.2.
 */
namespace Starter.Core.Infrastructure.Json;

internal sealed class AssemblyManifest
{
    public string? AssemblyName { get; set; }

    public string? Version { get; set; }

    public string? ManifestVersion { get; set; }

    public Dictionary<string, DependencyInfo> Dependencies { get; set; } = new();

    public Dictionary<string, DependencyInfo> StarterFiles { get; set; } = new();

    /// <summary>
    /// Read from the enum member name as text, not a number.
    /// </summary>
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter<HashAlgorithm>))]
    public HashAlgorithm HashAlgorithm { get; set; }
}
