/*
 * Fetches a URL as raw text or as JSON read with source-generated metadata.
 */
using System.Text.Json.Serialization.Metadata;

namespace Starter.Core.Abstractions.Infrastructure;

public interface IRestClient
{
    Task<string?> GetString(string url);

    Task<T?> Get<T>(string url, JsonTypeInfo<T> jsonType);
}
