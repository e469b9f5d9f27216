/*
 * Computes a file's SHA-1 or SHA-256 digest as a Base64 string, choosing the algorithm by matching
 * an identifier against the HashMethod constants. Each digest runs inside the error manager's
 * Guard, whose exception callback here yields an empty string.
 */
using System.Security.Cryptography;
using Starter.Core.Abstractions.Services;
using Starter.Core.Models;

namespace Starter.Core.Infrastructure; 

internal sealed class FileHash {
    private readonly IErrorManager _errorManager;

    public FileHash(IErrorManager errorManager) {
        _errorManager = errorManager;
    }

    /// <summary>
    /// An algorithm value other than the two HashMethod constants throws instead of returning an
    /// empty hash.
    /// </summary>
    public string ShaFileHash(string filePath, string algorithm) {
        return algorithm switch {
            HashMethod.Sha1 => Sha1FileChecksum(filePath),
            HashMethod.Sha256 => Sha256FileChecksum(filePath),
            _ => throw new InvalidOperationException("Unknown hash algorithm: " + algorithm)
        };
    }

    private string Sha1FileChecksum(string filePath) {
        return _errorManager.Guard(
            func: () => {
                // The using declarations dispose the stream and the hasher when the lambda
                // returns, so the file is not held open afterwards.
                using var stream = File.OpenRead(filePath);
                using var hasher = SHA1.Create();
                return Convert.ToBase64String(hasher.ComputeHash(stream));
            },
            onException: _ => string.Empty
        );
    }

    private string Sha256FileChecksum(string filePath) {
        return _errorManager.Guard(
            func: () => {
                using var stream = File.OpenRead(filePath);
                using var hasher = SHA256.Create();
                return Convert.ToBase64String(hasher.ComputeHash(stream));
            },
            onException: _ => string.Empty
        );
    }
}
