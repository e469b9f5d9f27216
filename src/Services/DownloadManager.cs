/*
 * Fetches a set of dependencies into a folder, at most Constants.MaxFileDownloadThreads at a time.
 * It turns the per-block byte counts reported by the downloader into a running total measured
 * against the summed manifest sizes. A failed file is logged and skipped, so the method completes
 * normally even when some files were not fetched.
 */
using Microsoft.Extensions.Logging;
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Abstractions.Services;
using Starter.Core.Extensions;
using Starter.Core.Infrastructure;
using Starter.Core.Logging;
using Starter.Core.Models;

namespace Starter.Core.Services;

/// <summary>
/// Downloads dependencies from remote storage into a folder, a few files at once, reporting the
/// bytes received against the sum of their sizes.
/// </summary>
internal sealed class DownloadManager : IDownloadManager
{
    private readonly IConnectionStrings _connectionStrings;
    private readonly IDownloader _downloader;
    private readonly ILogger<DownloadManager> _logger;

    public DownloadManager(IConnectionStrings connectionStrings, IDownloader downloader, ILogger<DownloadManager> logger)
    {
        _connectionStrings = connectionStrings;
        _downloader = downloader;
        _logger = logger;
    }

    public async Task DownloadDependencies(IEnumerable<Dependency> dependencies, string location, Action<ProgressInfo> progressUpdater)
    {
        var deps = dependencies.ToList();
        var totalSize = deps.Sum(d => d.Size);
        var received = 0L;
        // Callbacks arrive from concurrent downloads. The lock keeps the running total exact and
        // calls progressUpdater one at a time, so that callback should return quickly.
        var progressLock = new object();
        var remoteStorage = _connectionStrings.RemoteStorage;
        using var throttler = new SemaphoreSlim(Constants.MaxFileDownloadThreads);

        void OnBytesReceived(long bytes)
        {
            lock (progressLock)
            {
                received += bytes;
                progressUpdater(new ProgressInfo(received, 0, totalSize));
            }
        }

        async Task DownloadOne(Dependency dependency)
        {
            var url = remoteStorage + dependency.RemoteRelativePath.SanitizeRemotePath();
            await throttler.WaitAsync().ConfigureAwait(false);
            try
            {
                // The file is saved under RelativePath, while the integrity check looks at
                // LocalRelativePath.
                var localPath = Path.Combine(location, FS.NormaizePath(dependency.RelativePath));
                Directory.CreateDirectory(Path.GetDirectoryName(localPath)!);
                await _downloader.Download(new FileDownload(url, localPath, dependency.Size), OnBytesReceived)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.ReportError(e, LogParam.Of(LogPName.UrlRequest, url));
            }
            finally
            {
                throttler.Release();
            }
        }

        await Task.WhenAll(deps.Select(DownloadOne)).ConfigureAwait(false);
    }
}
