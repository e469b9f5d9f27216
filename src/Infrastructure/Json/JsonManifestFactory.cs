/*
 * Builds deployment and application manifest models from JSON text. CreateDeploymentManifest reads
 * a version manifest and derives the deployment folder from the directory of its assembly manifest
 * path. CreateApplicationManifest reads an assembly manifest, resolves one hash method name for
 * every file, and splits the files into starter dependencies and the rest. Starter files come from
 * the StarterFiles map when the manifest version allows it and the map is non-empty; otherwise
 * they are the Dependencies entries that match the path provider's StarterPaths wildcards. Both
 * methods return null when the JSON deserializes to null.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Abstractions.Services;
using Starter.Core.Helpers;
using Starter.Core.Infrastructure.Json.Serialization;
using Starter.Core.Models;

namespace Starter.Core.Infrastructure.Json;

internal sealed class JsonManifestFactory : IManifestFactory
{
    private readonly IPathProvider _pathProvider;
    /// <summary>
    /// Manifest versions below this, or versions that fail to parse, fall back to wildcard matching
    /// of starter files.
    /// </summary>
    private readonly Version _minVersionSupportingStarterDeps = new Version(1, 2);
    /// <summary>
    /// Case-insensitive property names, with both manifest types resolved through the combined
    /// source-generated contexts.
    /// </summary>
    private readonly JsonSerializerOptions _serializerOptions = new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true,
        TypeInfoResolver = JsonTypeInfoResolver.Combine(
            VersionManifestSerializerContext.Default,
            AssemblyManifestSerializerContext.Default)
    };

    public JsonManifestFactory(IPathProvider pathProvider)
    {
        _pathProvider = pathProvider;
    }

    public DeploymentManifest? CreateDeploymentManifest(string source)
    {
        var vm = JsonSerializer.Deserialize<VersionManifest>(source, _serializerOptions);
        if (vm is null)
        {
            return null;
        }

        var manifestPath = FS.NormaizePath(vm.AssemblyManifest!);

        // For a manifest path with no directory part, DeploymentPath is an empty string.
        return new DeploymentManifest
        {
            Version = vm.Version,
            Product = vm.Name,
            DeploymentPath = Path.GetDirectoryName(manifestPath),
            ApplicationManifestPath = manifestPath
        };
    }

    public ApplicationManifest? CreateApplicationManifest(string source, string pathPrefix)
    {
        var am = JsonSerializer.Deserialize<AssemblyManifest>(source, _serializerOptions);
        if (am is null)
        {
            return null;
        }

        // Throws NotSupportedException before any file is mapped if the algorithm is neither SHA1
        // nor SHA256.
        var hashMethod = ParseHashMethod(am.HashAlgorithm);
        var starterDependencies = GetStarterDependencies(am, pathPrefix, hashMethod);
        // Starter files are removed from the general list; Except compares using Dependency's own
        // equality and also drops duplicates.
        var dependencies = am.Dependencies
            .Select(dep => CreateDependency(dep, pathPrefix, hashMethod))
            .Except(starterDependencies)
            .ToList();

        return new ApplicationManifest
        {
            StarterDependencies = starterDependencies,
            Dependencies = dependencies
        };
    }

    private List<Dependency> GetStarterDependencies(AssemblyManifest assemblyManifest, string pathPrefix, string hashMethod)
    {
        if (HasStarterDepsSupport(assemblyManifest))
        {
            var deps = assemblyManifest.StarterFiles
                .Select(dep => CreateDependency(dep, pathPrefix, hashMethod))
                .ToList();

            // An empty StarterFiles map also falls back to wildcard matching.
            if (deps.Count > 0)
            {
                return deps;
            }
        }

        return assemblyManifest.Dependencies
            .Where(IsStarterDependency)
            .Select(dep => CreateDependency(dep, pathPrefix, hashMethod))
            .ToList();
    }

    private bool HasStarterDepsSupport(AssemblyManifest assemblyManifest)
    {
        // Example: "1.2" or "2.0" passes and "1.1" fails; null, text, or a single number such as
        // "2" fail to parse and count as unsupported.
        if (Version.TryParse(assemblyManifest.ManifestVersion, out var version))
        {
            return version >= _minVersionSupportingStarterDeps;
        }

        return false;
    }

    private bool IsStarterDependency(KeyValuePair<string, DependencyInfo> dependency)
    {
        // An entry is a starter file if its normalized key matches any StarterPaths wildcard.
        return _pathProvider.StarterPaths.Any(path => WildcardPattern.IsMatch(FS.NormaizePath(dependency.Key), path));
    }

    private static Dependency CreateDependency(KeyValuePair<string, DependencyInfo> dep, string pathPrefix, string hashMethod)
    {
        var relativePath = FS.NormaizePath(dep.Key);
        // The remote path is pathPrefix joined with the normalized key; an empty prefix leaves the
        // key unchanged.
        return new Dependency
        {
            Name = Path.GetFileName(relativePath),
            RelativePath = relativePath,
            RemoteRelativePath = Path.Combine(pathPrefix, relativePath),
            HashMethod = hashMethod,
            Hash = dep.Value.Hash,
            Size = dep.Value.Length,
            IsCompressed = dep.Value.Compressed,
            OriginalFile = dep.Value.Original is null ? null : GetOriginalFile(dep.Value.Original)
        };
    }

    private static Models.OriginalFile GetOriginalFile(Json.OriginalFile details)
    {
        return new Models.OriginalFile
        {
            RelativePath = FS.NormaizePath(details.Path!),
            Hash = details.Hash
        };
    }

    private static string ParseHashMethod(HashAlgorithm hashAlgorithm) => hashAlgorithm switch
    {
        HashAlgorithm.SHA1 => HashMethod.Sha1,
        HashAlgorithm.SHA256 => HashMethod.Sha256,
        _ => throw new NotSupportedException($"Hash algorithm '{hashAlgorithm}' is not supported.")
    };
}
