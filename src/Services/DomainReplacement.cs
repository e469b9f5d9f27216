/*
 * Chooses the domains the starter talks to and rewrites URLs to use them. InitAsync looks up the
 * remote log host first, then the API domain, falling back to the configured default mirror. Only
 * the API result decides the return value. ConstructUrl replaces a placeholder host in a URL with
 * the chosen domain. It uses a small hand-written parser so the scheme, port and path are kept and
 * only the host changes. Lookup results from TXT are logged with their errors and timing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Abstractions.Logging;
using Starter.Core.Abstractions.Services;
using Starter.Core.Logging;
using Starter.Core.Models;

namespace Starter.Core.Services;

sealed class DomainReplacement : IDomainReplacement
{
    private readonly ISettingsProvider _settingsProvider;
    private readonly IDomainLookup _domainLookup;
    private readonly IRemoteLogStash _remoteLogStash;
    private readonly ILogger<DomainReplacement> _logger;

    public DomainReplacement(ISettingsProvider settingsProvider, IDomainLookup domainLookup, IRemoteLogStash remoteLogStash, ILogger<DomainReplacement> logger)
    {
        _settingsProvider = settingsProvider;
        _domainLookup = domainLookup;
        _remoteLogStash = remoteLogStash;
        _logger = logger;
    }

    public string? Domain { get; private set; }

    public async Task<bool> InitAsync()
    {
        await InitLogDomain();
        // InitApiDomain runs after InitLogDomain, so remote logging can be set up by then. A
        // failed log-host lookup never changes the return value.
        return await InitApiDomain();
    }

    private async Task InitLogDomain()
    {
        var lgSource = _settingsProvider.DomainLgSource;
        // When no log source is configured, the remote log host is left uninitialized.
        if (lgSource is null)
            return;

        var lookupResult = await _domainLookup.GetAvailableDomain(lgSource);
        if (lookupResult.IsSuccess)
        {
            // IsSuccess means a domain was found, so the null-forgiving operator holds here.
            _remoteLogStash.InitHost(lookupResult.Domain!);
        }

        LogResult(lookupResult);
    }

    private async Task<bool> InitApiDomain()
    {
        var source = _settingsProvider.DomainSource;
        if (!string.IsNullOrEmpty(source))
        {
            var lookupResult = await _domainLookup.GetAvailableDomain(source);
            if (lookupResult.IsSuccess)
            {
                Domain = lookupResult.Domain;
            }
            else
            {
                // A failed lookup falls back to DefaultMirror. That mirror may itself be empty,
                // which makes InitAsync return false.
                Domain = _settingsProvider.DefaultMirror;
            }

            LogResult(lookupResult);
        }
        else
        {
            Domain = _settingsProvider.DefaultMirror;
        }

        return !string.IsNullOrEmpty(Domain);
    }

    public string ConstructUrl(string originUrl, string replacementToken)
    {
        if (string.IsNullOrEmpty(originUrl))
            throw new ArgumentException("OriginUrl can not be empty");

        var uri = new UriCustom(originUrl);
        // The host is compared exactly, including case. URLs with any other host are returned
        // unchanged, even if Domain was never set.
        if (uri.Host != replacementToken)
            return originUrl;

        if (string.IsNullOrEmpty(Domain))
            throw new ArgumentException("Domain can not be empty");

        uri.Host = Domain;

        return uri.ToString();
    }

    /// <summary>
    /// Splits a URL into scheme, host, optional port and optional path at the first "://", the
    /// first "/" after it, and the first ":" in the host.
    /// </summary>
    class UriCustom
    {
        internal UriCustom(string url)
        {
            var delimiterIndex = url.IndexOf(Uri.SchemeDelimiter);
            if (delimiterIndex == -1)
            {
                throw new UriFormatException("wrong url format");
            }

            var withScheme = url[..delimiterIndex];
            var hostAndPath = url[(delimiterIndex + Uri.SchemeDelimiter.Length)..];

            var separatorIndex = hostAndPath.IndexOf('/');
            if (separatorIndex == -1)
            {
                Scheme = withScheme;
                Host = hostAndPath;
            }
            else
            {
                Scheme = withScheme;
                Host = hostAndPath[..separatorIndex];
                // The stored path leaves out its leading slash. ToString adds the slash back.
                PathAndQuery = hostAndPath[(separatorIndex + 1)..];
            }

            var portSeparatorIndex = Host.IndexOf(':');
            if (portSeparatorIndex != -1)
            {
                // The port is kept as text, so it is written back exactly as given.
                Port = Host[(portSeparatorIndex + 1)..];
                Host = Host[..portSeparatorIndex];
            }
        }

        internal string Scheme { get; }
        internal string Host { get; set; }
        internal string? Port { get; }
        internal string? PathAndQuery { get; }

        public override string ToString()
        {
            var result = $"{Scheme}{Uri.SchemeDelimiter}{Host}";
            if (!string.IsNullOrEmpty(Port))
            {
                result += $":{Port}";
            }

            if (PathAndQuery is not null)
            {
                result += $"/{PathAndQuery}";
            }

            return result;
        }
    }

    private void LogResult(DomainLookupResult result)
    {
        // Only TXT lookups produce a DnsDomainLookupResult. A domain taken from the cache is not
        // logged here.
        if (result is not DnsDomainLookupResult dnsDomainLookupResult)
            return;

        if (dnsDomainLookupResult.IsSuccess)
        {
            WriteToLog("Domain received from txt", dnsDomainLookupResult);
            return;
        }

        WriteToLog("Domains not received from txt", dnsDomainLookupResult);
    }

    private void WriteToLog(string message, DnsDomainLookupResult lookupResult)
    {
        // The errors are joined one per line into one parameter. The elapsed milliseconds are
        // narrowed to int.
        _logger.ReportMessage(message,
            LogParam.Of(LogPName.DopInfo, string.Join(Environment.NewLine, lookupResult.Errors)),
            LogParam.Of(LogPName.DopInfoInt, (int)lookupResult.LookupTimeMs));
    }
}
