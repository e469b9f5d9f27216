using System.Text.RegularExpressions;

namespace Starter.Core.Helpers;

/// <summary>
/// Hides the host and port of every http(s) URL behind the token that ConnectionStrings uses.
/// </summary>
public static partial class UrlRegexHelper
{
    [GeneratedRegex(@"(https?://)[^/\s?#""'()<>]+", RegexOptions.IgnoreCase)]
    private static partial Regex UrlHostRegex();

    public static string CleanDomains(string text)
    {
        return UrlHostRegex().Replace(text, "$1[domain]");
    }
}
