/*
 * Pairs the domains found by a TXT lookup with the errors met along the way.
 */
namespace DomainResolver.Models;

public sealed class TxtDomainResult(string[] domains, List<string> errors)
{
    public string[] Domains { get; } = domains;

    public List<string> Errors { get; } = errors;
}
