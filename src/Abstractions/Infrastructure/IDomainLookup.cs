/*
 * Resolves a domain for a domain source as a DomainLookupResult.
 */
using Starter.Core.Models;

namespace Starter.Core.Abstractions.Infrastructure;

public interface IDomainLookup
{
    Task<DomainLookupResult> GetAvailableDomain(string domainSource);
}
