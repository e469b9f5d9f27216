/*
 * Writes one remote file to a local path through a pooled HttpClient, reporting each block's byte
 * count through a callback. Files up to Constants.WholeFileDownloadMaxSize arrive in one plain
 * GET. Larger ones arrive as consecutive inclusive byte ranges written in order to the same
 * stream. After each range, the chunk size manager is told to grow or shrink the next chunk,
 * depending on how long that range took.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Abstractions.Services;
using Starter.Core.Models;

namespace Starter.Core.Infrastructure;

/// <summary>
/// Fetches a small file in one request and a larger one in HTTP ranges whose size follows the
/// speed of the previous chunk.
/// </summary>
internal sealed class HttpDownloader : IDownloader {
    private readonly IHttpClientPool _httpClientPool;
    private readonly IChunkSizeManager _chunkSizeManager;

    public HttpDownloader(IHttpClientPool httpClientPool, IChunkSizeManager chunkSizeManager) {
        _httpClientPool = httpClientPool;
        _chunkSizeManager = chunkSizeManager;
    }

    public async Task Download(FileDownload fileDownload, Action<long> bytesReceived) {
        // The client goes back to the pool in the finally block, even when a request throws.
        var client = _httpClientPool.Rent();
        try {
            var buffer = new byte[Constants.DefaultBufferSize];
            // FileMode.Create truncates any earlier copy, so every call starts from an empty file.
            await using var output = new FileStream(fileDownload.LocalPath, FileMode.Create, FileAccess.Write,
                FileShare.None, Constants.DefaultBufferSize, useAsync: true);

            if (fileDownload.ExpectedSize <= Constants.WholeFileDownloadMaxSize) {
                await Fetch(client, fileDownload.RemotePath, null, output, buffer, bytesReceived).ConfigureAwait(false);
                return;
            }

            for (long offset = 0; offset < fileDownload.ExpectedSize;) {
                // ChunkSize is read again on each pass, so the latest adjustment applies. Example:
                // a size of 1,000 with a chunk of 400 gives ranges 0–399, 400–799 and 800–999, the
                // last cut to the file's end.
                var end = Math.Min(offset + _chunkSizeManager.ChunkSize, fileDownload.ExpectedSize) - 1;
                var stopwatch = Stopwatch.StartNew();
                await Fetch(client, fileDownload.RemotePath, new RangeHeaderValue(offset, end), output, buffer, bytesReceived)
                    .ConfigureAwait(false);

                // The measured time covers the whole request, headers included.
                if (stopwatch.ElapsedMilliseconds < Constants.DefaultChunkDownloadTimeMs)
                    _chunkSizeManager.IncreaseChunkSize();
                else
                    _chunkSizeManager.DecreaseChunkSize();

                offset = end + 1;
            }
        }
        finally {
            _httpClientPool.Return(client);
        }
    }

    private static async Task Fetch(HttpClient client, string url, RangeHeaderValue? range, Stream output,
        byte[] buffer, Action<long> bytesReceived) {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Range = range;
        using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead)
            .ConfigureAwait(false);
        // Any non-success status throws out of Download and leaves a partly written file.
        response.EnsureSuccessStatusCode();

        await using var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        int read;
        while ((read = await input.ReadAsync(buffer).ConfigureAwait(false)) > 0) {
            await output.WriteAsync(buffer.AsMemory(0, read)).ConfigureAwait(false);
            bytesReceived(read);
        }
    }
}
