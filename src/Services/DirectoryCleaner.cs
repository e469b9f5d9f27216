/*
 * Deletes files under the configured target folder that are no longer wanted after an update. A
 * file is kept if it is listed as a dependency or starter dependency in the given manifest, if it
 * is the log file, or if its relative path matches one of the retain patterns. Those patterns are
 * the configured retain files plus the starter's update paths. Failed deletions are logged and
 * skipped, and the deleted paths are then reported as one message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using Starter.Core.Abstractions.Services;
using Starter.Core.Helpers;
using Starter.Core.Infrastructure;
using Starter.Core.Logging;
using Starter.Core.Models;

namespace Starter.Core.Services;

internal class DirectoryCleaner : IDirectoryCleaner
{
    private readonly IPathProvider _pathProvider;
    private readonly ILogger<DirectoryCleaner> _logger;
    private readonly string _targetLocation;
    private readonly string[] _retainPaths;

    public DirectoryCleaner(ISettingsProvider settingsProvider, IPathProvider pathProvider, ILogger<DirectoryCleaner> logger)
    {
        _pathProvider = pathProvider;
        _logger = logger;
        // The target folder and retain patterns are read once here, so later changes to the
        // settings do not affect this instance.
        _targetLocation = settingsProvider.TargetLocation;

        // Initialize retain paths with both configured files and required updater paths
        _retainPaths = [.. settingsProvider.RetainFiles, .. _pathProvider.UpdatedStarterPaths];
    }

    public void DeleteOldFiles(ApplicationManifest applicationManifest)
    {
        // Lists every file, including those in subfolders, before deleting any, so the pass works
        // on a fixed list.
        var allFiles = Directory.GetFiles(_targetLocation, "*.*", SearchOption.AllDirectories);

        // Create set of files that should be kept
        var filesToRetain = applicationManifest.Dependencies
            .Concat(applicationManifest.StarterDependencies)
            .Select(d => Path.Combine(_targetLocation, FS.NormaizePath(d.LocalRelativePath)))
            .ToHashSet();

        // Track deleted files
        var deletedFiles = new List<string>();

        // Manifest paths are normalized and joined to the target folder so they match the absolute
        // paths from the file listing.
        foreach (var file in allFiles)
        {
            // The delete is attempted only for files not retained. A file that could not be
            // deleted is left out of the report.
            if (!ShouldRetainFile(file, filesToRetain) && TryDeleteFile(file))
            {
                deletedFiles.Add(file);
            }
        }

        // Log results if any files were deleted
        if (deletedFiles.Count > 0)
        {
            // Paths are joined one per line into a single log parameter.
            var filesList = string.Join(Environment.NewLine, deletedFiles);
            _logger.ReportMessage(
                message: "Directory cleaned",
                LogParam.Of(LogPName.DopInfo, filesList));
        }
    }

    /// <summary>
    /// The checks run from cheapest to most general. The manifest lookup and the log-file test both
    /// ignore case, so paths that differ only in letter case still match.
    /// </summary>
    private bool ShouldRetainFile(string filePath, HashSet<string> filesToRetain)
    {
        // Check if file is in the retain list
        if (filesToRetain.Contains(filePath, StringComparer.InvariantCultureIgnoreCase))
        {
            return true;
        }

        // Check if it's the log file
        var isLogFile = filePath.Equals(_pathProvider.LogFilePath, StringComparison.InvariantCultureIgnoreCase);
        if (isLogFile)
        {
            return true;
        }

        // Check if the file matches any retain patterns
        return MatchesRetainPattern(filePath);
    }

    private bool MatchesRetainPattern(string filePath)
    {
        var relativePath = GetRelativePath(filePath);
        // Patterns are matched against the path relative to the target folder, not the absolute
        // path.
        return _retainPaths.Any(pattern => WildcardPattern.IsMatch(relativePath, pattern));
    }

    private string GetRelativePath(string filePath)
    {
        return Path.GetRelativePath(_targetLocation, filePath);
    }

    private bool TryDeleteFile(string filePath)
    {
        try
        {
            File.Delete(filePath);
            return true;
        }
        catch (Exception ex)
        {
            _logger.ReportError(ex);
            return false;
        }
    }
}
