/*
 * Checks the dependencies' files in a folder against their expected hashes.
 */
using Starter.Core.Models;

namespace Starter.Core.Abstractions.Services;

public interface IFileIntegrityChecker
{
    CheckIntegrityBatchResult CheckFolderIntegrity(IEnumerable<Dependency> dependencies, string folder);
}
