/*
 * Sets the host of the remote log stash from a domain.
 */
namespace Starter.Core.Abstractions.Logging;

public interface IRemoteLogStash
{
    void InitHost(string domain);
}
