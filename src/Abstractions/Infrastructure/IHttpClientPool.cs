/*
 * Hands out HttpClient instances that callers give back after use.
 */
namespace Starter.Core.Abstractions.Infrastructure;

public interface IHttpClientPool
{
    HttpClient Rent();

    void Return(HttpClient client);
}
