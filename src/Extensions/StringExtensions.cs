namespace Starter.Core.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Turns a manifest path into a URL path: '/' separators and no leading '/'.
    /// </summary>
    public static string SanitizeRemotePath(this string path)
    {
        return path.Replace('\\', '/').TrimStart('/');
    }
}
