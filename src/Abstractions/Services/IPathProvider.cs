namespace Starter.Core.Abstractions.Services;

/// <summary>
/// Supplied by the library's caller.
/// </summary>
public interface IPathProvider
{
    /// <summary>
    /// The launcher's own files, kept apart from the application's dependencies.
    /// </summary>
    string[] StarterPaths { get; }

    /// <summary>
    /// Files the launcher updates itself; a directory clean keeps them.
    /// </summary>
    string[] UpdatedStarterPaths { get; }

    string LogFilePath { get; }
}
