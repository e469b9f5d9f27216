/*
 * Domain lookup result that also records the lookup time in milliseconds and any error messages.
 */
using System.Collections.Generic;

namespace Starter.Core.Models;

public class DnsDomainLookupResult(string domain, long lookupTimeMs, List<string> errors) : DomainLookupResult(domain)
{
    public long LookupTimeMs { get; } = lookupTimeMs;

    public IReadOnlyList<string> Errors { get; } = errors;
}
