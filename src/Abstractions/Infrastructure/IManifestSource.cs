/*
 * Describes a manifest source by its manifest name and whether it is a fallback.
 */
namespace Starter.Core.Abstractions.Infrastructure;

public interface IManifestSource
{
    string ManifestName { get; }

    bool IsFallback { get; }
}
