/*
 * Path and hash recorded under a dependency's optional Original entry.
 */
namespace Starter.Core.Infrastructure.Json;

internal class OriginalFile
{
    public string? Path { get; set; }

    public string? Hash { get; set; }
}
