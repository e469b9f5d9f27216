/*
 * Holds a chunk size that callers step up or down, bounded by a minimum and maximum fixed at
 * construction. Each step is sized from the current value and applied with a lock-free
 * compare-and-swap, so concurrent callers never lose an update.
 */
using System;
using System.Threading;
using Starter.Core.Abstractions.Services;

namespace Starter.Core.Services;

class ChunkSizeManager : IChunkSizeManager
{
    public const int _factor = 8;

    private readonly long _minChunkSize;
    private readonly long _maxChunkSize;
    private long _chunkSize;

    public long ChunkSize => _chunkSize;

    public ChunkSizeManager(long initialSize, long minSize, long maxSize)
    {
        if (initialSize < minSize || initialSize > maxSize)
            throw new ArgumentOutOfRangeException(nameof(initialSize));

        _chunkSize = initialSize;
        _minChunkSize = minSize;
        _maxChunkSize = maxSize;
    }

    public void IncreaseChunkSize() => ChangeChunkSize(true);

    public void DecreaseChunkSize() => ChangeChunkSize(false);

    private void ChangeChunkSize(bool up)
    {
        long oldSize, delta, newSize;
        // The compare-and-swap retries whenever another thread changed _chunkSize after it was
        // read, so each call applies exactly one step to the latest value.
        do
        {
            oldSize = _chunkSize;
            // Example: oldSize 1,048,576 gives 131,072 + 1,024 = 132,096, unless half the minimum
            // is larger. The result is then clamped to the bounds.
            delta = Math.Max(_minChunkSize / 2, (oldSize / _factor) + (long)Math.Sqrt(oldSize));
            newSize = up ? Math.Min(oldSize + delta, _maxChunkSize) : Math.Max(oldSize - delta, _minChunkSize);
        }
        while (Interlocked.CompareExchange(ref _chunkSize, newSize, oldSize) != oldSize);
    }
}
