/*
 * Holds shared size, timeout and thread-count limits as compile-time constants.
 */
namespace Starter.Core.Infrastructure;

internal static class Constants
{
    public const int MaxFileDownloadThreads = 3;
    public const int DefaultTimeoutSeconds = 30;

    public const long KBSize = 1 * 1024;
    public const long MBSize = KBSize * 1024;
    public const long MaxChunkSize = 10 * MBSize;
    public const long MinChunkSize = 128 * KBSize;
    public const long WholeFileDownloadMaxSize = 1 * MBSize;
    public const int DefaultChunkDownloadTimeMs = 250;

    /// <summary>
    /// The cast is needed because KBSize is long, and 256 * 1024 gives 262,144 bytes.
    /// </summary>
    public const int DefaultBufferSize = 256 * (int)KBSize;
}
