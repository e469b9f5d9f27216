/*
 * Per-file manifest entry: size, hash, compression flag and optional original-file details.
 */
namespace Starter.Core.Infrastructure.Json;

internal sealed class DependencyInfo
{
    public long Length { get; set; }

    public string? Hash { get; set; }

    public bool Compressed { get; set; }

    public OriginalFile? Original { get; set; }
}
