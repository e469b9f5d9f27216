/*
 * Result of checking a set of dependencies: the ones found valid plus one error per failed
 * dependency, and it counts as valid only when there are no errors.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Starter.Core.Models;

public sealed class CheckIntegrityBatchResult
{
    public required IReadOnlyList<Dependency> ValidDeps { get; init; }
    public required IReadOnlyList<CheckIntegrityResult> Errors { get; init; }

    public bool IsValid => Errors.Count == 0;
}
