namespace Starter.Core.Models;

/// <summary>
/// Path and hash of the unpacked file behind a compressed dependency.
/// </summary>
public class OriginalFile
{
    /// <summary>
    /// Gets or sets the relative path of the original file.
    /// </summary>
    public string RelativePath { get; set; } = null!;

    /// <summary>
    /// Gets or sets the hash of the original file.
    /// </summary>
    public string Hash { get; set; } = null!;
}
