/*
 * Decompresses every compressed file in a directory, optionally deleting the originals.
 */
namespace Starter.Core.Abstractions.Services;

public interface IDecompressionService
{
    Task DecompressAllFiles(string directory, bool deleteOriginal = true);
}
