/*
 * Decompresses gzip files, either one at a time or every .gz file under a directory tree. The
 * directory path starts a task for each file, and a shared semaphore lets only four of them run at
 * once. Each file is written next to its source without the .gz suffix. A failed file is logged
 * and counted, not thrown, so one bad archive does not stop the rest. The source is deleted only
 * after it decompresses successfully.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Starter.Core.Abstractions.Services;

namespace Starter.Core.Services;

internal class DecompressionService : IDecompressionService
{
    private const int MaxConcurrency = 4;
    private readonly ILogger<DecompressionService> _logger;
    /// <summary>
    /// The service is registered as a singleton, so this limit covers all concurrent calls, not
    /// just one directory pass.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(MaxConcurrency);

    public DecompressionService(ILogger<DecompressionService> logger)
    {
        _logger = logger;
    }

    public async Task DecompressAllFiles(string directory, bool deleteOriginal = true)
    {
        if (!Directory.Exists(directory))
            throw new DirectoryNotFoundException($"Directory not found: {directory}");

        // Searches subdirectories too, so nested archives are included.
        var gzipFiles = Directory.GetFiles(directory, "*.gz", SearchOption.AllDirectories);

        if (gzipFiles.Length == 0)
        {
            return;
        }

        _logger.LogDebug("Found {Count} gzip files in directory: {Directory}", gzipFiles.Length, directory);

        // All tasks start at once, and each one waits on the semaphore before doing any work.
        var tasks = gzipFiles.Select(file => DecompressFileConcurrent(file, deleteOriginal));
        var results = await Task.WhenAll(tasks).ConfigureAwait(false);
        var successCount = results.Count(r => r);

        _logger.LogDebug("Successfully decompressed {Count} out of {Total} files", successCount, gzipFiles.Length);
    }

    private async Task<bool> DecompressFileConcurrent(string filePath, bool deleteOriginal)
    {
        await _semaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            // DecompressFile catches its own stream errors and returns false. This catch handles
            // what it throws before that: a missing file or a wrong extension, such as a file
            // removed after the listing.
            var success = await DecompressFile(filePath).ConfigureAwait(false);
            // The original is kept when decompression failed, so the data can still be retried.
            if (success && deleteOriginal)
            {
                if (!TryDeleteFile(filePath))
                {
                    _logger.LogWarning("Failed to delete original file: {File}", filePath);
                }
            }

            return success;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to decompress file: {File}", filePath);
            return false;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Throws on a missing file or a name without .gz. Stream errors are logged and reported as
    /// false instead.
    /// </summary>
    public async Task<bool> DecompressFile(string filePath, string? outputPath = null)
    {
        if (!File.Exists(filePath))
            throw new FileNotFoundException($"File not found: {filePath}");

        if (!filePath.EndsWith(".gz", StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("File must have .gz extension", nameof(filePath));

        if (string.IsNullOrWhiteSpace(outputPath))
        {
            // Example: "dir/data.bin.gz" becomes "dir/data.bin". A path without a directory part
            // gives an empty prefix, which resolves against the working directory.
            outputPath = Path.Combine(
                Path.GetDirectoryName(filePath) ?? string.Empty,
                Path.GetFileNameWithoutExtension(filePath));
        }

        try
        {
            using var inputStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            using var gzipStream = new GZipStream(inputStream, CompressionMode.Decompress);
            // FileMode.Create overwrites an existing file of the same name.
            using var outputStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write);

            await gzipStream.CopyToAsync(outputStream).ConfigureAwait(false);

            _logger.LogDebug("Successfully decompressed: {Input} -> {Output}", filePath, outputPath);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to decompress file: {File}", filePath);
            // Removes the file at the output path so a truncated result is not left behind. A
            // failed removal is only logged.
            if (File.Exists(outputPath))
            {
                if (!TryDeleteFile(outputPath))
                {
                    _logger.LogWarning("Failed to delete partial output file: {File}", outputPath);
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Swallows every exception, so callers only see whether the delete succeeded.
    /// </summary>
    private bool TryDeleteFile(string file)
    {
        try
        {
            File.Delete(file);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
