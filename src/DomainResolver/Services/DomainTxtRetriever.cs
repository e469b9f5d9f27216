/*
 * Looks up the TXT records of a name and turns them into candidate domains plus error messages, so
 * callers get a result instead of an exception. Each call makes one query through the instance's
 * lookup client. A failed response, an exception and an empty answer each add one message, and the
 * first two also leave the list empty.
 */
using DnsClient;
using DomainResolver.Interfaces;
using DomainResolver.Models;

namespace DomainResolver.Services;

/// <summary>
/// Asks the system's name servers for TXT records; every non-empty string of every record is one
/// candidate domain, in answer order.
/// </summary>
public sealed class DomainTxtRetriever : IDomainTxtRetriever
{
    private readonly LookupClient _lookupClient = new();

    public async Task<TxtDomainResult> TryGetTxtDomain(string source)
    {
        var errors = new List<string>();
        try
        {
            var response = await _lookupClient.QueryAsync(source, QueryType.TXT).ConfigureAwait(false);
            if (response.HasError)
            {
                errors.Add($"TXT lookup of {source} failed: {response.ErrorMessage}");
                return new TxtDomainResult([], errors);
            }

            // Example: records ["a.test", " "] and ["b.test"] give ["a.test", "b.test"].
            var domains = response.Answers.TxtRecords()
                .SelectMany(record => record.Text)
                .Select(text => text.Trim())
                .Where(text => text.Length > 0)
                .ToArray();

            if (domains.Length == 0)
            {
                errors.Add($"No TXT record found for {source}");
            }

            return new TxtDomainResult(domains, errors);
        }
        catch (Exception e)
        {
            errors.Add($"TXT lookup of {source} failed: {e.Message}");
            return new TxtDomainResult([], errors);
        }
    }
}
