/*
 * Sorts dependencies into those whose local file in a folder exists and hashes to the expected
 * value, and those that fail. Each failure records whether the file exists and its computed hash.
 * Every dependency lands in exactly one of the two lists, in input order.
 */
using Starter.Core.Abstractions.Services;
using Starter.Core.Extensions;
using Starter.Core.Infrastructure;
using Starter.Core.Models;

namespace Starter.Core.Services;

/// <summary>
/// Compares each dependency's local file in a folder with the hash the manifest expects.
/// </summary>
internal sealed class FileIntegrityChecker : IFileIntegrityChecker
{
    private readonly FileHash _fileHash;

    public FileIntegrityChecker(FileHash fileHash)
    {
        _fileHash = fileHash;
    }

    public CheckIntegrityBatchResult CheckFolderIntegrity(IEnumerable<Dependency> dependencies, string folder)
    {
        var validDeps = new List<Dependency>();
        var errors = new List<CheckIntegrityResult>();

        foreach (var dependency in dependencies)
        {
            var file = Path.Combine(folder, FS.NormaizePath(dependency.LocalRelativePath));
            var exists = File.Exists(file);
            // The hash is computed only for a file that exists, using the dependency's own
            // HashMethod; a missing file keeps a null hash.
            var localHash = exists ? _fileHash.ShaFileHash(file, dependency.HashMethod) : null;

            // This is plain string equality, so the hash must match exactly, letter case included.
            if (exists && localHash == dependency.ExpectedHash())
            {
                validDeps.Add(dependency);
                continue;
            }

            errors.Add(new CheckIntegrityResult
            {
                Dependency = dependency,
                IsExistsLocally = exists,
                LocalHash = localHash
            });
        }

        return new CheckIntegrityBatchResult { ValidDeps = validDeps, Errors = errors };
    }
}
