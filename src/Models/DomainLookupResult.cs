/*
 * Result of resolving a domain; it counts as success only when the domain string is non-empty.
 */
using System.Diagnostics.CodeAnalysis;

namespace Starter.Core.Models;

public class DomainLookupResult(string domain)
{
    [MemberNotNullWhen(true, nameof(Domain))]
    public bool IsSuccess => !string.IsNullOrEmpty(Domain);

    public string? Domain { get; } = domain;
}
