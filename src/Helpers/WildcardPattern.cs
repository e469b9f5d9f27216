using System.Text.RegularExpressions;

namespace Starter.Core.Helpers;

/// <summary>
/// Whole-string match where '*' is any run of characters and '?' one character, ignoring case and
/// treating '\' and '/' as the same separator.
/// </summary>
public static class WildcardPattern
{
    public static bool IsMatch(string input, string pattern)
    {
        var regex = "^" + Regex.Escape(Unify(pattern)).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        return Regex.IsMatch(Unify(input), regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }

    private static string Unify(string path) => path.Replace('\\', '/');
}
