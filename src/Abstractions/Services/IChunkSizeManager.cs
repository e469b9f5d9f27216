/*
 * Tracks the current download chunk size and lets callers grow or shrink it.
 */
namespace Starter.Core.Abstractions.Services;

public interface IChunkSizeManager
{
    long ChunkSize { get; }

    void IncreaseChunkSize();

    void DecreaseChunkSize();
}
