/*
 * Describes one manifest file: its local and remote paths, size and hash, and, when compressed,
 * the original file's metadata. Two dependencies are equal when their relative paths match
 * ignoring case and their hashes match exactly; this is what lets Updater remove already valid
 * files from the download list with Except.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Starter.Core.Models;

public class Dependency
{
    public string RelativePath { get; set; } = null!;

    public string RemoteRelativePath { get; set; } = null!;

    public long Size { get; set; }

    /// <summary>
    /// Задаёт хеш файла.
    /// </summary>
    public string? Hash { get; set; }
    public string HashMethod { get; set; } = string.Empty;

    public string? Name { get; set; }

    /// <summary>
    /// For a compressed entry the local path comes from OriginalFile rather than from RelativePath.
    /// </summary>
    public string LocalRelativePath => IsCompressed ? OriginalFile.RelativePath : RelativePath;

    /// <summary>
    /// Указывает, является ли зависимость сжатой.
    /// </summary>
    [MemberNotNullWhen(true, nameof(OriginalFile))]
    public bool IsCompressed { get; [MemberNotNullWhen(true, nameof(OriginalFile))] set; }

    /// <summary>
    /// Содержит метаданные исходного файла для сжатых зависимостей.
    /// </summary>
    public OriginalFile? OriginalFile { get; set; }

    protected bool Equals(Dependency other)
    {
        // Paths are compared ignoring case, but hashes are compared ordinally, so the same hash in
        // upper and lower case counts as different.
        return string.Equals(RelativePath, other.RelativePath, StringComparison.OrdinalIgnoreCase)
               && string.Equals(Hash, other.Hash);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null)
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        if (obj.GetType() != GetType())
            return false;

        return Equals((Dependency)obj);
    }

    public override int GetHashCode()
    {
        // The path hash uses the same case-insensitive comparer as Equals, so paths that differ
        // only in case hash alike.
        return (RelativePath is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(RelativePath)) * 397 ^ (Hash?.GetHashCode() ?? 0);
    }
}
