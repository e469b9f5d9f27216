/*
 * Finds a reachable domain for a named source. It first tries a domain cached for that source and
 * checks it by fetching status.json over HTTPS. If the cached domain fails the check or is
 * missing, it asks the TXT retriever for candidates and probes them in order. The first one that
 * responds as available is saved to the cache. TXT results carry their errors and elapsed time for
 * the caller to log.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using DomainResolver.Interfaces;
using Microsoft.Extensions.Logging;
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Abstractions.Services;
using Starter.Core.Logging;
using Starter.Core.Models;

namespace Starter.Core.Services;

public sealed class DomainLookup : IDomainLookup
{
    private readonly IDomainCache _domainCache;
    private readonly IMirrorChecker _mirrorChecker;
    private readonly IDomainTxtRetriever _domainTxtRetriever;
    private readonly ILogger<DomainLookup> _logger;

    public DomainLookup(IDomainCache domainCache, IMirrorChecker mirrorChecker, IDomainTxtRetriever domainTxtRetriever, ILogger<DomainLookup> logger)
    {
        _domainCache = domainCache;
        _mirrorChecker = mirrorChecker;
        _domainTxtRetriever = domainTxtRetriever;
        _logger = logger;
    }

    public async Task<DomainLookupResult> GetAvailableDomain(string domainSource)
    {
        // A cached domain that fails its status check is treated like a miss, so the TXT lookup
        // runs and can overwrite the cache entry.
        var cached = await TryGetCachedDomain(domainSource);
        if (cached.IsSuccess)
        {
            return cached;
        }

        return await FetchAndCacheDomainFromTxt(domainSource);
    }

    private async Task<DomainLookupResult> TryGetCachedDomain(string domainSource)
    {
        if (!_domainCache.TryGetDomain(domainSource, out var cachedLocation))
        {
            // Returns a result with a null domain to signal a miss; GetAvailableDomain then moves
            // on to the TXT lookup.
            return new(domain: null);
        }

        var parameters = new Dictionary<LogPName, object>();
        // Only the first three characters are logged. Shorter values log no parameter at all.
        if (cachedLocation.Length >= 3)
        {
            parameters.Add(LogPName.DopInfo, cachedLocation[..3] + "...");
        }

        _logger.ReportMessage(
            message: "Received domain from cache",
            dopParams: [.. parameters]);

        return await CheckStatus(cachedLocation) ? new(cachedLocation) : new(domain: null);
    }

    private async Task<DnsDomainLookupResult> FetchAndCacheDomainFromTxt(string domainSource)
    {
        var result = await TryGetDomainFromTxt(domainSource);
        if (result.IsSuccess)
        {
            // Only a domain that passed its status check is cached.
            _domainCache.SaveDomain(domainSource, result.Domain);
        }

        return result;
    }

    private async Task<DnsDomainLookupResult> TryGetDomainFromTxt(string source)
    {
        // The timing covers both the TXT retrieval and every availability probe.
        var sw = Stopwatch.StartNew();

        var result = await _domainTxtRetriever.TryGetTxtDomain(source);
        var availableDomain = await SelectFirstAvailableDomain(result.Domains);

        sw.Stop();

        return new(availableDomain, sw.ElapsedMilliseconds, result.Errors);
    }

    private async Task<string?> SelectFirstAvailableDomain(string[] domains)
    {
        // Candidates are probed one after another in the order the TXT retriever returned them.
        // The logged position counts from one.
        for (var i = 0; i < domains.Length; i++)
        {
            if (await CheckStatus(domains[i]))
            {
                _logger.ReportMessage(
                    message: "TXT Domain is available",
                    LogParam.Of(LogPName.DopInfoInt, i + 1));
                return domains[i];
            }
        }

        _logger.ReportMessage("All txt-domains are unavailable");
        return null;
    }

    /// <summary>
    /// Returns false without a request for a null or blank domain. A null status also counts as
    /// unavailable but is not logged.
    /// </summary>
    private async Task<bool> CheckStatus(string? domain)
    {
        if (string.IsNullOrWhiteSpace(domain))
        {
            return false;
        }

        var status = await _mirrorChecker.GetMirrorStat($"https://{domain}/status.json");

        if (status is null)
        {
            return false;
        }

        if (!status.IsAvailable)
        {
            _logger.ReportMessage("Domain isn't available");
            return false;
        }

        return true;
    }
}
