/*
 * Stores and looks up the last domain saved for each domain source.
 */
using System.Diagnostics.CodeAnalysis;

namespace Starter.Core.Abstractions.Infrastructure;

public interface IDomainCache
{
    bool TryGetDomain(string source, [NotNullWhen(true)] out string? domain);

    void SaveDomain(string source, string domain);
}
