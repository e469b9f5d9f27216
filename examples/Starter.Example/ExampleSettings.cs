/*
 * Holds every setting the example reads from a single flat JSON object and serves it as both
 * ISettingsProvider and IPathProvider. Load deserializes the whole file in one call. It then
 * returns a copy in which the three location settings have been passed through
 * FS.ExpandUserProfilePath, with every other value kept as read. Keys absent from the JSON keep
 * the initializers, so text settings default to empty strings, lists to empty arrays and flags to
 * false, never null.
 */
using System.Text.Json;
using Starter.Core.Abstractions.Services;
using Starter.Core.Infrastructure;

namespace Starter.Example;

/// <summary>
/// The caller's settings and paths, read from one flat JSON object.
/// </summary>
public sealed record ExampleSettings : ISettingsProvider, IPathProvider
{
    /// <summary>
    /// Properties are matched to JSON keys by the serializer's default rules, which are
    /// case-sensitive, so a key spelled "assemblyName" leaves this empty.
    /// </summary>
    public string AssemblyName { get; init; } = string.Empty;
    public string[] SatelliteAssemblies { get; init; } = [];
    public bool CheckSingleton { get; init; }
    public string DomainSource { get; init; } = string.Empty;
    public string DefaultMirror { get; init; } = string.Empty;
    public string RelativeSource { get; init; } = string.Empty;
    public bool InformErrors { get; init; }
    public string DomainLgSource { get; init; } = string.Empty;
    public bool CleanDirectory { get; init; }
    public string[] RetainFiles { get; init; } = [];
    public string ManifestName { get; init; } = string.Empty;
    public string TargetLocation { get; init; } = string.Empty;
    public string TempFilesLocation { get; init; } = string.Empty;
    public string LogsIndexName { get; init; } = string.Empty;
    public string[] StarterPaths { get; init; } = [];
    public string[] UpdatedStarterPaths { get; init; } = [];
    public string LogFilePath { get; init; } = string.Empty;
    public bool ForceFileLogging { get; init; }

    public static ExampleSettings Load(string path)
    {
        var settings = JsonSerializer.Deserialize<ExampleSettings>(File.ReadAllText(path))!;
        return settings with
        {
            TargetLocation = FS.ExpandUserProfilePath(settings.TargetLocation),
            TempFilesLocation = FS.ExpandUserProfilePath(settings.TempFilesLocation),
            LogFilePath = FS.ExpandUserProfilePath(settings.LogFilePath)
        };
    }
}
