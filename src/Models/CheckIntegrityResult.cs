/*
 * Outcome for a single dependency: whether it passed, whether its file exists locally, and the
 * hash found locally, if any.
 */
using System.Diagnostics.CodeAnalysis;

namespace Starter.Core.Models;

public class CheckIntegrityResult
{
    public required Dependency Dependency { get; init; }

    public bool IsValid { get; init; }

    public bool IsExistsLocally { get; init; }

    public string? LocalHash { get; init; }
}
