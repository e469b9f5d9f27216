using System.Text.Json;

namespace Starter.Core.Infrastructure.Json;

/// <summary>
/// Hash types supported for checking downloaded files.
/// </summary>
internal enum HashAlgorithm
{
    SHA1,   // Hash using the SHA1 algorithm
    SHA256, // Hash using the SHA256 algorithm    
}
