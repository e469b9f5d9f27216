/*
 * Resolves a domain through InitAsync and builds URLs from an origin URL and a replacement token.
 */
namespace Starter.Core.Abstractions.Services;

public interface IDomainReplacement
{
    string? Domain { get; }

    Task<bool> InitAsync();

    string ConstructUrl(string originUrl, string replacementToken);
}
