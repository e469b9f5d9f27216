using DomainResolver.Models;

namespace DomainResolver.Interfaces;

public interface IDomainTxtRetriever
{
    /// <summary>
    /// Reads the candidate domains from the TXT records of <paramref name="source"/>. Never throws.
    /// </summary>
    Task<TxtDomainResult> TryGetTxtDomain(string source);
}
