/*
 * Supplies the remote storage base that download URLs are appended to.
 */
namespace Starter.Core.Abstractions.Infrastructure;

public interface IConnectionStrings
{
    string RemoteStorage { get; }
}
