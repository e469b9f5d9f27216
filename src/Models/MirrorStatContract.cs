/*
 * JSON shape of a mirror status reply. IsAvailable is true only for "true" after trimming,
 * ignoring case, and false for null.
 */
using System;
using System.Text.Json.Serialization;

namespace Starter.Core.Models;

public class MirrorStatContract
{
    [JsonPropertyName("available")]
    public string? Available { get; set; }

    public bool IsAvailable => Available?.Trim()
        .Equals("true", StringComparison.InvariantCultureIgnoreCase) ?? false;
}
