/*
 * Deserialization target for the JSON version manifest; its AssemblyManifest path becomes
 * ApplicationManifestPath.
 */
namespace Starter.Core.Infrastructure.Json;

internal sealed class VersionManifest
{
    public string? Name { get; set; }

    public string? Version { get; set; }

    public string? ManifestVersion { get; set; }

    public long? TimeStamp { get; set; }

    public string? AssemblyManifest { get; set; }
}
