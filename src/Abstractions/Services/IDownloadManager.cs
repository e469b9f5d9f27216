/*
 * Downloads dependencies into a folder, reporting progress through a callback.
 */
using Starter.Core.Models;

namespace Starter.Core.Abstractions.Services;

public interface IDownloadManager
{
    Task DownloadDependencies(IEnumerable<Dependency> dependencies, string location, Action<ProgressInfo> progressUpdater);
}
