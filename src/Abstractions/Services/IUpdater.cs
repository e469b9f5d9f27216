using System;
using System.Threading.Tasks;
using Starter.Core.Models;

namespace Starter.Core.Abstractions.Services;

/// <summary>
/// Each step feeds the next: Init's pair goes to CheckForUpdates, whose payload goes to
/// DownloadUpdate and then VerifyDownloadedFiles.
/// </summary>
public interface IUpdater
{
    /// <summary>
    /// Initializes the local and remote manifests, preparing the system for update operations
    /// </summary>
    Task<ManifestPair> Init();

    /// <summary>
    /// Determines whether newer versions are available
    /// </summary>
    UpdatePayload CheckForUpdates(ManifestPair manifestPair);

    /// <summary>
    /// Downloads updated assets
    /// </summary>
    Task DownloadUpdate(UpdatePayload payload, Action<ProgressInfo> progressUpdater);

    /// <summary>
    /// Verifies integrity of downloaded files
    /// </summary>
    Task<bool> VerifyDownloadedFiles(UpdatePayload payload, Action<ProgressInfo> progressUpdater);

    /// <summary>
    /// Install downloaded update
    /// </summary>
    Task InstallUpdate();

    /// <summary>
    /// Start post update cleanup
    /// </summary>
    void Cleanup(ApplicationManifest applicationManifest);
}
