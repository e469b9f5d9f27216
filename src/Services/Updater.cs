/*
 * Drives an update cycle in which each step uses the previous step's result. Init resolves a
 * domain and fetches the manifest pair. CheckForUpdates checks the manifest's dependencies against
 * the target folder, then the temp folder. DownloadUpdate fetches and unpacks into temp, and
 * VerifyDownloadedFiles rechecks and retries once. InstallUpdate copies the temp tree over the
 * target, and Cleanup removes temp and can remove old files. Both folder paths are shared by all
 * steps.
 */
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Abstractions.Services;
using Starter.Core.Extensions;
using Starter.Core.Infrastructure;
using Starter.Core.Logging;
using Starter.Core.Models;
using Microsoft.Extensions.Logging;

namespace Starter.Core.Services;

internal class Updater : IUpdater
{
    private readonly ISettingsProvider _settingsProvider;
    private readonly IDomainReplacement _domainReplacement;
    private readonly IUpdateResolver _updateResolver;
    private readonly IFileIntegrityChecker _fileIntegrityChecker;
    private readonly IDownloadManager _downloadManager;
    private readonly IDirectoryCleaner _directoryCleaner;
    private readonly IDecompressionService _decompressionService;
    private readonly IErrorManager _errorManager;
    private readonly ILogger<Updater> _logger;
    private readonly string _targetLocation;
    private readonly string _tempFilesLocation;

    public Updater(
        ISettingsProvider settingsProvider,
        IDomainReplacement domainReplacement,
        IUpdateResolver updateResolver,
        IFileIntegrityChecker fileIntegrityChecker,
        IDownloadManager downloadManager,
        IDirectoryCleaner directoryCleaner,
        IDecompressionService decompressionService,
        IErrorManager errorManager,
        ILogger<Updater> logger)
    {
        _settingsProvider = settingsProvider;
        _domainReplacement = domainReplacement;
        _updateResolver = updateResolver;
        _fileIntegrityChecker = fileIntegrityChecker;
        _downloadManager = downloadManager;
        _directoryCleaner = directoryCleaner;
        _decompressionService = decompressionService;
        _errorManager = errorManager;
        _logger = logger;

        // Paths are read once here, so later changes to the settings are not seen by this
        // instance.
        _targetLocation = settingsProvider.TargetLocation;
        _tempFilesLocation = settingsProvider.TempFilesLocation;
    }
    
    public async Task<ManifestPair?> Init()
    {
        // If no domain resolves, null is returned without fetching, which is the same signal
        // callers get from a failed manifest fetch.
        var isResolved = await _domainReplacement.InitAsync().ConfigureAwait(false);
        if (!isResolved)
        {
            _logger.ReportMessage("Ошибка получения домена!");
            return null;
        }
        return await _updateResolver.FetchManifests().ConfigureAwait(false);
    }
    
    public UpdatePayload CheckForUpdates(ManifestPair manifestPair)
    {
        // First pass: if every manifest dependency is already valid in the target folder, no
        // update is needed.
        var targetFolderCheckResult = _fileIntegrityChecker.CheckFolderIntegrity(manifestPair.ApplicationManifest.Dependencies, _targetLocation);

        if (targetFolderCheckResult.IsValid)
        {
            return new UpdatePayload(false, []);
        }

        // Only dependencies that failed in the target move on, and the temp folder is checked for
        // ones that are already valid there.
        var invalidDeps = targetFolderCheckResult.Errors.Select(x => x.Dependency).ToList();

        var tempCheckResult = _fileIntegrityChecker.CheckFolderIntegrity(invalidDeps, _tempFilesLocation);
        
        // Nothing in temp is reusable, so every invalid dependency is downloaded.
        if (tempCheckResult.ValidDeps.Count == 0)
        {
            return new UpdatePayload(true, invalidDeps);
        }
        
        // Except relies on Dependency equality (path ignoring case, plus hash): 5 invalid
        // dependencies with 2 already valid in temp leave 3 to download.
        var filesToDownload = invalidDeps.Except(tempCheckResult.ValidDeps).ToList();

        return new UpdatePayload(true, filesToDownload);
    }
    
    public async Task DownloadUpdate(UpdatePayload payload, Action<ProgressInfo> progressUpdater)
    {
        // Returns without doing anything when the check found nothing to update.
        if (!payload.NeedUpdate)
        {
            return;
        }
        await DownloadUpdate(payload.FilesToDownload, _tempFilesLocation, progressUpdater);
    }

    public async Task<bool> VerifyDownloadedFiles(UpdatePayload payload, Action<ProgressInfo> progressUpdater)
    {
        // Only the payload's list is checked; files skipped because they were already valid in
        // temp are not rechecked here.
        var dependenciesCheckResult = _fileIntegrityChecker.CheckFolderIntegrity(payload.FilesToDownload, _tempFilesLocation);
    
        if (dependenciesCheckResult.IsValid)
            return true;

        var invalidDeps = dependenciesCheckResult.Errors.Select(e => e.Dependency).ToArray();
    
        _logger.ReportMessage($"Обнаружены нескачанные файлы ({invalidDeps.Length}). Попытка повторной загрузки");

        // A single retry downloads and unpacks only the dependencies that failed the check.
        await DownloadUpdate(invalidDeps, _tempFilesLocation, progressUpdater)
            .ConfigureAwait(false);
    
        // The recheck covers only the retried set; if any still fail, their errors are logged and
        // false is returned.
        var retestResult = _fileIntegrityChecker.CheckFolderIntegrity(invalidDeps, _tempFilesLocation);
        
        if (!retestResult.IsValid)
        {
            retestResult.ReportErrors(_logger);
            return false;
        }

        return true;
    }

    private async Task DownloadUpdate(IEnumerable<Dependency> dependencies, string location, Action<ProgressInfo> progressUpdater)
    {
        try
        {
            // Everything is downloaded first, then the whole location is decompressed in one pass
            // rather than file by file.
            await _downloadManager.DownloadDependencies(dependencies, location, progressUpdater).ConfigureAwait(false);

            await _decompressionService.DecompressAllFiles(location, true).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // Download and decompression exceptions are logged and not rethrown, so callers only
            // find missing files through VerifyDownloadedFiles.
            _logger.ReportError(e);
        }
    }

    public async Task InstallUpdate()
    {
        // The copy runs on the thread pool so the caller's thread is not blocked during the file
        // copy.
        await Task.Run(() =>
        {
            _errorManager.Guard(() =>
            {
                // Copies the whole temp tree, including files reused from temp that were not in
                // the payload.
                CopyRecursive(_tempFilesLocation, _targetLocation);
            });
        });
    }

    public void Cleanup(ApplicationManifest applicationManifest)
    {
        _errorManager.Guard(() =>
        {
            // Temp is deleted only if it exists; a failed delete is logged and does not stop the
            // old-file cleanup below.
            if (Directory.Exists(_tempFilesLocation) && !FS.DeleteDirectory(_tempFilesLocation, true))
            {
                _logger.ReportMessage("Couldn't delete temp folder");
            }

            // Old files in the target are removed only when the setting is enabled, and the
            // cleaner is given the application manifest.
            if (_settingsProvider.CleanDirectory)
            {
                _directoryCleaner.DeleteOldFiles(applicationManifest);
            }
        });
    }

    /// <seealso cref="https://stackoverflow.com/questions/9725979/easiest-way-to-copy-files-from-directory-and-subdirectory"> TL;DR: depth first file moving</seealso>
    private void CopyRecursive(string sourceFolder, string destFolder)
    {
        // The destination folder is created before any file is copied into it.
        if (!Directory.Exists(destFolder))
        {
            Directory.CreateDirectory(destFolder);
        }

        var files = Directory.GetFiles(sourceFolder);
        foreach (var file in files)
        {
            var name = Path.GetFileName(file);
            var dest = Path.Combine(destFolder, name);
            
            // Each file is copied inside its own guard call.
            _errorManager.Guard(() =>
            {
                FS.TryCopy(file, dest);
            });
        }

        // Files at this level are copied first, and then each subfolder is handled by recursing
        // into the matching destination folder.
        var folders = Directory.GetDirectories(sourceFolder);
        foreach (var folder in folders)
        {
            var name = Path.GetFileName(folder);
            var dest = Path.Combine(destFolder, name);
            CopyRecursive(folder, dest);
        }
    }
}
