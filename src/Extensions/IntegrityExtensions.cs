/*
 * Supports integrity checks. It picks which manifest hash a dependency's local file must match,
 * and logs one message per failed file of a check result, giving the file's local path, whether it
 * exists and both hashes.
 */
using Microsoft.Extensions.Logging;
using Starter.Core.Logging;
using Starter.Core.Models;

namespace Starter.Core.Extensions;

public static class IntegrityExtensions
{
    /// <summary>
    /// The hash of the local file: the unpacked original's for a compressed dependency.
    /// </summary>
    internal static string? ExpectedHash(this Dependency dependency)
    {
        return dependency.IsCompressed ? dependency.OriginalFile.Hash : dependency.Hash;
    }

    public static void ReportErrors(this CheckIntegrityBatchResult result, ILogger logger)
    {
        // A missing file has no local hash, so that part of its message comes out blank.
        foreach (var error in result.Errors)
        {
            logger.ReportMessage(
                message: "File failed the integrity check",
                LogParam.Of(LogPName.Source, error.Dependency.LocalRelativePath),
                LogParam.Of(LogPName.DopInfo,
                    $"Exists locally: {error.IsExistsLocally}; expected hash: {error.Dependency.ExpectedHash()}; local hash: {error.LocalHash}"));
        }
    }
}
