/*
 * Declares read-only settings: assembly names, source and mirror strings, manifest, target,
 * temp-file and log-index names, plus flags for singleton checks, error reporting and directory
 * cleanup.
 */
namespace Starter.Core.Abstractions.Services;

public interface ISettingsProvider
{
    string AssemblyName { get; }
    string[] SatelliteAssemblies { get; }
    bool CheckSingleton { get; }
    string DomainSource { get; }
    string DefaultMirror { get; }
    string RelativeSource { get; }
    bool InformErrors { get; }
    string DomainLgSource { get; }
    bool CleanDirectory { get; }
    string[] RetainFiles { get; }
    string ManifestName { get; }
    string TargetLocation { get; }
    string TempFilesLocation { get; }
    string LogsIndexName { get; }
}
